/*
 * Declares the enums and data contracts that the development-object operations of
 * IDevelopmentObject send and receive, plus the grid row that
 * IServiceDataDictionary.LoadRecordGrid2 returns.
 */
using System.Collections.Generic;

namespace SoldeVex.ERP.Data.Contract.Core
{
    public enum ActionType
    {
        /// <summary>
        /// WCF serializes enum members by name, so renaming save or delete changes what clients
        /// send.
        /// </summary>
        save,
        delete
    }

    public enum generatorType
    {
        /// <summary>
        /// Development is 0 and Production is 1, so an unset generatorType field means Development.
        /// </summary>
        Development,
        Production
    }

    /// <summary>
    /// A development object as found by search, or read with its related objects.
    /// </summary>
    public class V_ObjectSearch
    {
        public string type { get; set; }

        public string name { get; set; }

        /// <summary>
        /// The @ lets the keyword serve as an identifier; the property itself is named object.
        /// </summary>
        public string @object { get; set; }

        public string active { get; set; }

        public string instance { get; set; }

        public string application { get; set; }

        public string module { get; set; }

        public string module_text { get; set; }

        public string submodule { get; set; }

        public string version { get; set; }

        /// <summary>
        /// All version parts are strings here, whereas SaveDevObject takes major, minor, revision
        /// and build as int.
        /// </summary>
        public string version_major { get; set; }

        public string version_minor { get; set; }

        public string version_revision { get; set; }

        public string version_build { get; set; }

        public string locked { get; set; }

        public string view { get; set; }

        public string code_dev { get; set; }

        public string code_prod { get; set; }

        public string description { get; set; }

        /// <summary>
        /// Nests further V_ObjectSearch items; it stays null unless set, because no constructor
        /// creates it.
        /// </summary>
        public List<V_ObjectSearch> Relations { get; set; }
    }

    /// <summary>
    /// A development object to save.
    /// </summary>
    public class V_DevtObject
    {
        public string version { get; set; }

        /// <summary>
        /// The only int property of this class; version itself is a string.
        /// </summary>
        public int version_build { get; set; }

        public string active { get; set; }

        public string locked { get; set; }

        public string application { get; set; }

        public string module { get; set; }

        public string submodule { get; set; }

        public string @object { get; set; }

        public string view { get; set; }

        public string code_dev { get; set; }

        public string code_prod { get; set; }

        public string description { get; set; }

        public string create_by { get; set; }
    }

    /// <summary>
    /// A row of try_emp_main.
    /// </summary>
    public class V_GridData
    {
        /// <summary>
        /// Every column, the dates and sequence included, is a string, so no date or number format
        /// is enforced here.
        /// </summary>
        public string instance { get; set; }

        public string empid { get; set; }

        public string sequence { get; set; }

        public string start_date { get; set; }

        public string end_date { get; set; }

        public string employee_name { get; set; }
    }
}
