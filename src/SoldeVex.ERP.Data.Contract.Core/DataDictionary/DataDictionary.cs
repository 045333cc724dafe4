/*
 * Defines plain property bags that mirror data-dictionary rows: a table's period settings, each
 * field's type and validation rules, domains, and the name-value pairs that carry one record's
 * fields. Of these, DataType reads only field_name and data_type of V_StructureField; the other
 * properties are just carried as data. Lists of V_DataCollection lists are how records travel
 * through IServiceDataDictionary and V_TableAttributeDataContract.
 */
namespace SoldeVex.ERP.Data.Contract.Core.DataDictionary
{
    /// <summary>
    /// A row of core_data_dict_structure: a table's period management.
    /// </summary>
    public class V_Structure
    {
        public string period_constraint_type { get; set; }

        public string period_start_date_field { get; set; }

        public string period_end_date_field { get; set; }

        public string period_sequence_field { get; set; }
    }

    /// <summary>
    /// A row of core_data_dict_structure_field: one field of a table and its rules.
    /// </summary>
    public class V_StructureField
    {
        /// <summary>
        /// DataType.CheckDataType looks fields up by this name with an exact, case-sensitive match.
        /// </summary>
        public string field_name { get; set; }

        public int seq { get; set; }

        public string field_type { get; set; }

        /// <summary>
        /// Compared with the DataTypeName constants by exact string match; in CheckDataType a name
        /// matching none of them lets every value pass.
        /// </summary>
        public string data_type { get; set; }

        /// <summary>
        /// is_key, is_mandatory and is_encrypted are strings rather than bool, so whatever flag
        /// text the table stores comes through unchanged.
        /// </summary>
        public string is_key { get; set; }

        public string is_mandatory { get; set; }

        public int data_length { get; set; }

        public string default_value { get; set; }

        public string char_case { get; set; }

        public string is_encrypted { get; set; }

        public string conversion_libraryname { get; set; }

        public string conversion_classname { get; set; }

        public string conversion_function { get; set; }

        public string val_table { get; set; }

        public string val_field { get; set; }

        public string val_filter { get; set; }

        /// <summary>
        /// The length limits are int here but strings in V_Domain; the minimum and maximum values
        /// are strings in both and must be parsed by data type before numbers or dates can be
        /// compared.
        /// </summary>
        public int val_min_length { get; set; }

        public int val_max_length { get; set; }

        public string val_min_value { get; set; }

        public string val_max_value { get; set; }

        public string val_regex { get; set; }
    }

    /// <summary>
    /// A row of core_data_dict_fieldref.
    /// </summary>
    public class V_FieldRefs
    {
    }

    /// <summary>
    /// A row of core_data_dict_domain.
    /// </summary>
    public class V_Domain
    {
        public string PackageName { get; set; }

        public string DomainName { get; set; }

        public string Status { get; set; }

        public int BuildSystem { get; set; }

        public int BuildCustom { get; set; }

        public string IsTransported { get; set; }

        public string SystemType { get; set; }

        public string DataType { get; set; }

        public int DataLength { get; set; }

        /// <summary>
        /// V_StructureField has no property matching DataDecimals.
        /// </summary>
        public int DataDecimals { get; set; }

        public string DefaultValue { get; set; }

        public string CharCase { get; set; }

        public string ConversionFunction { get; set; }

        public string IsMasked { get; set; }

        public string IsCompressed { get; set; }

        public string Is_Encrypted { get; set; }

        public string Val_table { get; set; }

        public string Val_min_length { get; set; }

        public string Val_max_length { get; set; }

        public string Val_min_value { get; set; }

        public string Val_max_value { get; set; }

        public string Val_regex { get; set; }
    }

    /// <summary>
    /// One field of a record: its name and value.
    /// </summary>
    public class V_DataCollection
    {
        /// <summary>
        /// The field name; a record is a list of these, and grids pass lists of such lists.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// dynamic compiles to object, so any value can be carried, and member access on it is
        /// bound at run time.
        /// </summary>
        public dynamic Value { get; set; }

        public bool SkipValidation { get; set; }
    }
}
