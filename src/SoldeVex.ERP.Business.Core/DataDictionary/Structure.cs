/*
 * Reads data-dictionary metadata for one instance: the structure header row of a table and the
 * list of its field definitions, filtered by package, table name and status. Each query is built
 * as parameterized SQL and run through DbAccess.ExecuteReader. Every returned row is copied into a
 * V_Structure or V_StructureField by matching each result column name to a public writable
 * property of the same name through reflection. The instance ID is fixed at construction and goes
 * into every query, and Structure is a thin subclass that only forwards that ID to the base
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVex.ERP.Data.Access;
using System.Data;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using System.Reflection;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    /// <summary>
    /// Holds one DbAccess for its whole lifetime and scopes every query to the instance ID it was
    /// created with; both lookups are virtual so a subclass can replace them.
    /// </summary>
    public class StructureField
    {
        /// <summary>
        /// Created once per object and shared by both query methods; the finalizer closes its
        /// transaction.
        /// </summary>
        DbAccess dbaccess;
        string InstanceID;
        public StructureField(string instanceId)
        {
            dbaccess = new DbAccess();
            InstanceID = instanceId;
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object, not at a fixed point, so the
        /// transaction closes at an unpredictable time after the last use.
        /// </summary>
        ~StructureField()
        {
            dbaccess.CloseTransaction();
        }

        /// <summary>
        /// Returns the structure header row matching instance, package, table and status, or null
        /// when none matches; if several match, the first one read is returned.
        /// </summary>
        public virtual V_Structure GetStructure(string package_name, string table_name,string status)
        {
            List<V_Structure> items = new List<V_Structure>();

            string sqlerror = string.Empty;
            try
            {
                // Selects every column, so a column added to the table is mapped without code
                // changes as long as V_Structure has a property with the same name.
                StringBuilder sbQuery = new StringBuilder("SELECT field.* FROM core_data_dict_structure as field ");
                sbQuery.Append(" WHERE field.instance=@instance AND field.package_name=@package_name AND field.table_name=@table_name AND field.status=@status");



                DBParameter[] dbparam = new DBParameter[] { 
                    new DBParameter {ParameterName = "@instance", DbType = DbType.String , Value = InstanceID},
                    new DBParameter {ParameterName = "@package_name", DbType = DbType.String , Value = package_name},
                    new DBParameter {ParameterName = "@table_name", DbType = DbType.String , Value = table_name},
                    new DBParameter {ParameterName = "@status", DbType = DbType.String , Value = status}
                };

                DBParameter[] outParameters = { };

                // Any exception raised by DbAccess reaches the catch below and is rethrown to the
                // caller.
                IDataReader result = dbaccess.ExecuteReader(dbparam, ref outParameters, false, sbQuery.ToString(), ref sqlerror);

                try
                {
                    sbQuery.Clear();
                    while (result.Read())
                    {
                        V_Structure t = new V_Structure();
                        // Maps by column name: a column with no matching public writable property
                        // is skipped, and a property with no matching column keeps its default.
                        for (int i = 0; i < result.FieldCount; i++)
                        {
                            string fieldname = result.GetName(i);
                            PropertyInfo pi = t.GetType().GetProperty(fieldname, BindingFlags.Public | BindingFlags.Instance);
                            if (null != pi && pi.CanWrite)
                            {
                                // NULL columns are skipped so the property keeps its initial value
                                // instead of receiving DBNull, which SetValue would reject for a
                                // typed property.
                                if (result[fieldname] != DBNull.Value)
                                {
                                    // The value is assigned exactly as the reader returns it, with
                                    // no conversion, so the column's database type must match the
                                    // property type or SetValue throws.
                                    pi.SetValue(t, result[fieldname], null);
                                }
                            }
                        }
                        items.Add(t);
                    }
                    result.Dispose();
                }
                finally
                {
                    if (result != null)
                        result.Dispose();
                }
            }
            catch (Exception exc)
            {
                sqlerror = exc.Message;
                // The bare throw rethrows the original exception with its stack trace, so callers
                // see the database or mapping error unchanged.
                throw;
            }
            // FirstOrDefault yields null for an empty list; callers must check for that.
            return items.FirstOrDefault();
        }

        /// <summary>
        /// Returns every field definition of the table for this instance, package and status, in
        /// reader order; the result is an empty list, not null, when nothing matches.
        /// </summary>
        public virtual List<V_StructureField> GetStructureFields(string package_name, string table_name,string status)
        {
            List<V_StructureField> items = new List<V_StructureField>();
            string sqlerror = string.Empty;
            try
            {
                // Columns are listed explicitly because the joined structure table shares names
                // such as instance and package_name with the field table.
                StringBuilder sbQuery = new StringBuilder("SELECT field.instance, field.package_name, field.table_name, field.field_name, field.status, field.build_system, field.build_custom, field.is_transported, field.system_type, field.heading_title, field.full_title, field.description, field.seq, field.field_type, field.parent_package, field.parent_name, field.domain_name, field.fieldref_package, field.fieldref_name, field.is_key, field.is_mandatory, field.data_length, field.data_decimals, field.default_value, field.char_case, field.conversion_function, field.is_masked, field.is_compressed, field.is_encrypted, field.val_table, field.val_min_length, field.val_max_length, field.val_min_value, field.val_max_value, field.val_regex, field.entry_help_package, field.entry_help, field.field_documentation, field.is_foreign, field.foreign_package, field.foreign_table, field.foreign_field, field.foreign_type, field.foreign_empty, field.foreign_cardinality, field.foreign_message_package, field.foreign_message_name, field.create_by, field.create_at, field.change_by, field.create_by,field.change_at,field.data_type,field.domain_package,   ");
                // These structure columns repeat on every field row, so each V_StructureField
                // carries the table's period and audit column settings next to its own definition.
                sbQuery.Append("structure.period_constraint_type,");
                sbQuery.Append("structure.period_start_date_field,");
                sbQuery.Append("structure.period_end_date_field,");
                sbQuery.Append("structure.period_sequence_field,");
                sbQuery.Append("structure.audit_create_by_field,");
                sbQuery.Append("structure.audit_change_by_field,");
                sbQuery.Append("structure.audit_create_at_field,");
                sbQuery.Append("structure.audit_change_at_field,");
                sbQuery.Append("field.currency_id,");
                sbQuery.Append("field.conversion_libraryname,");
                sbQuery.Append("field.conversion_classname,");
                sbQuery.Append("field.conversion_function,");
                sbQuery.Append("field.format_datetime,");
                sbQuery.Append("field.val_field,");
                sbQuery.Append("field.val_filter");
                sbQuery.Append(" FROM ");
                sbQuery.Append(" core_data_dict_structure_field AS field ");
                sbQuery.Append(" JOIN ");
                sbQuery.Append("core_data_dict_structure AS structure");
                sbQuery.Append(" ON ");
                // The inner join needs all five keys, build values included, so a field row pairs
                // only with the structure row of the same build, and a field without such a row is
                // not returned.
                sbQuery.Append(" field.build_custom = structure.build_custom");
                sbQuery.Append(" AND");
                sbQuery.Append(" field.build_system = structure.build_system");
                sbQuery.Append(" AND");
                sbQuery.Append(" field.instance = structure.instance");
                sbQuery.Append(" AND");
                sbQuery.Append(" field.package_name = structure.package_name");
                sbQuery.Append(" AND ");
                sbQuery.Append(" field.table_name = structure.table_name ");
                // Only field.status is filtered; the joined structure row may have any status.
                sbQuery.Append(" WHERE field.instance=@instance AND field.package_name=@package_name AND field.table_name=@table_name AND field.status=@status");


                DBParameter[] dbparam = new DBParameter[] { 
                    new DBParameter {ParameterName = "@instance", DbType = DbType.String , Value = InstanceID},
                    new DBParameter {ParameterName = "@package_name", DbType = DbType.String , Value = package_name},
                    new DBParameter {ParameterName = "@table_name", DbType = DbType.String , Value = table_name},
                    new DBParameter {ParameterName = "@status", DbType = DbType.String , Value = status}
                };

                DBParameter[] outParameters = { };

                IDataReader result = dbaccess.ExecuteReader(dbparam, ref outParameters, false, sbQuery.ToString(), ref sqlerror);

                try
                {
                    sbQuery.Clear();
                    while (result.Read())
                    {
                        // Uses the same name-to-property mapping as GetStructure, applied to each
                        // row.
                        V_StructureField t = new V_StructureField();
                        for (int i = 0; i < result.FieldCount; i++)
                        {
                            string fieldname = result.GetName(i);
                            PropertyInfo pi = t.GetType().GetProperty(fieldname, BindingFlags.Public | BindingFlags.Instance);
                            if (null != pi && pi.CanWrite)
                            {
                                if (result[fieldname] != DBNull.Value)
                                {
                                    pi.SetValue(t, result[fieldname], null);
                                }
                            }
                        }
                        items.Add(t);
                    }
                    result.Dispose();
                }
                finally
                {
                    if (result != null)
                        result.Dispose();
                }
            }
            catch (Exception exc)
            {
                sqlerror = exc.Message;
                throw;
            }
            return items;
        }
    }

    /// <summary>
    /// Adds no members to StructureField; constructing it gives the same two lookups under another
    /// type name.
    /// </summary>
    public class Structure : StructureField
    {
        public Structure(string instanceid)
            : base(instanceid)
        { }
    }
}
