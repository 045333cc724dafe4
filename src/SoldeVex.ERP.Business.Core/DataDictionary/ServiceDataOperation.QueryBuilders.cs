/*
 * Builds parameterized INSERT, DELETE and UPDATE statements for the table in TableName, and
 * returns the SQL text through a ref argument. Each builder bracket-quotes column names with
 * QuoteName and derives parameter names with ParameterName. Each builder then pairs every data key
 * with the StructurFields entries whose field_type is "P" to create a typed DBParameter. The rest
 * of the class loads a validation assembly by reflection, clears the shared field lists on
 * Dispose, and forwards message lookups to MessageDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVex.ERP.Business.ICore.DataDictionary;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.ERP.Data.Access;
namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public partial class ServiceDataOperation : Authentication, IDisposable, IServiceDataOperation, IMessageDictionary
    {
        /// <summary>
        /// Doubles each closing bracket so the name stays inside one bracketed identifier, e.g.
        /// "a]b" becomes "a]]b", written as [a]]b]; null is returned unchanged.
        /// </summary>
        private static string QuoteName(string name)
        {
            return name == null ? name : name.Replace("]", "]]");
        }

        /// <summary>
        /// Keeps only letters, digits and underscores so the result can follow "@", e.g. "my-col"
        /// becomes "mycol"; null is returned unchanged.
        /// </summary>
        private static string ParameterName(string name)
        {
            return name == null ? name : new string(name.Where(ch => char.IsLetterOrDigit(ch) || ch == '_').ToArray());
        }

        public List<DBParameter> BuildInsertQuery(List<V_DataCollection> data, ref string queryString)
        {
            // Deferred query over the shared StructurFields, so it is evaluated only when the
            // parameter query below is materialized.
            var allFields = (from a in StructurFields.OrderBy(a => a.seq)
                             where a.field_type == "P"
                             select a);

            StringBuilder query = new StringBuilder();
            query.Append("INSERT INTO [" + QuoteName(TableName) + "] (");
            int i = 0;
            foreach (V_DataCollection col in data)
            {
                i++;
                query.Append("[" + QuoteName(col.Key) + "]");

                // The comma goes after every entry except the last, so an empty list gives
                // "()VALUES();".
                if (i < data.Count())
                {
                    query.Append(",");
                }
            }
            query.Append(")VALUES(");

            int j = 0;
            foreach (V_DataCollection col in data)
            {
                j++;
                query.Append( "@" + ParameterName(col.Key) );

                if (j < data.Count())
                {
                    query.Append(",");
                }
            }
            query.Append(");");
            queryString = query.ToString();
            DataType dttype = new DataType(StructurFields);
            // Keys that match no "P" field, or match several, give zero or several parameters
            // respectively, since this is a plain cross join with a filter.
            var result = (from d in data
                          from f in allFields
                          where (d.Key == f.field_name)
                          select new DBParameter(d.Key, dttype.GetClrType(f.field_type) , d.Value));

            List<DBParameter> parameters = result.ToList();
            return parameters;
        }

        public List<DBParameter> BuildDeleteQuery(List<V_DataCollection> data, ref string queryString)
        {
            var allFields = (from a in StructurFields.OrderBy(a => a.seq)
                             where a.field_type == "P"
                             select a);

            StringBuilder query = new StringBuilder();
            query.Append("DELETE  FROM [" + QuoteName(TableName) + "] WHERE ");

            var result = (from d in data
                          from f in allFields
                          where (d.Key == f.field_name)
                      select f
                      );
            int i = 0;
            // If nothing matches, the text ends in "WHERE " with no condition.
            foreach (V_StructureField st in result)
            {
                i++;
                query.Append(" [" + QuoteName(st.field_name) + "] = @" + ParameterName(st.field_name) );

                if (i < result.Count())
                {
                    query.Append(" AND ");
                }
            }
            queryString = query.ToString();
            DataType dttype = new DataType(StructurFields);
            // Parameters follow data order here, while the WHERE clause follows field seq order.
            var par = (from d in data
                     from f in allFields
                     where (d.Key == f.field_name)
                     select new DBParameter(d.Key, dttype.GetClrType(f.field_type), d.Value));

            List<DBParameter> parameters = par.ToList();
            return parameters;
        }

        public List<DBParameter> BuildUpdateQuery(List<V_DataCollection> keyOriginal, List<V_DataCollection> newKey, List<V_DataCollection> data, ref string queryString)
        {
            var allFields = (from a in StructurFields.OrderBy(a => a.seq)
                             where a.field_type == "P"
                             select a);

            StringBuilder query = new StringBuilder();
            query.Append("UPDATE  [" + QuoteName(TableName) + "] SET ");
            int i = 0;
            // Only data is checked for null; newKey and keyOriginal are enumerated directly below.
            if (data != null)
            {
                foreach (V_DataCollection col in data)
                {
                    i++;
                    query.Append("[" + QuoteName(col.Key) + "] = @" + ParameterName(col.Key));
                    if (i < data.Count)
                    {
                        query.Append(",");
                    }
                }
            }
          

            // Joins the data assignments and the new-key assignments only when both sides produced
            // at least one entry.
            if (newKey != null && newKey.Count > 0 && data != null && data.Count > 0)
            {
                query.Append(",");
            }

            int j = 0;
            foreach (V_DataCollection col in newKey)
            {
                j++;
                // The "_new" suffix keeps the new key value apart from the old one when both refer
                // to the same column.
                query.Append("[" + QuoteName(col.Key) + "] = @" + ParameterName(col.Key) + "_new");
                if (j < newKey.Count)
                {
                    query.Append(",");
                }
            }

            int k = 0;
            query.Append(" WHERE ");
            foreach (V_DataCollection col in keyOriginal)
            {
                k++;
                // The "_old" suffix lets the WHERE clause find the row by its key before the
                // change.
                query.Append("[" + QuoteName(col.Key) + "] = @" + ParameterName(col.Key) + "_old");
                if (k < keyOriginal.Count)
                {
                    query.Append(" AND ");
                }
            }

            queryString = query.ToString();
            DataType dttype = new DataType(StructurFields);
            // Parameters are added as data values, then old keys, then new keys, and their names
            // carry the same suffixes as the SQL text.
            List<DBParameter> parameters = new List<DBParameter>();
            var resultData = (from d in data
                              from f in allFields
                              where (d.Key == f.field_name)
                              select new DBParameter(d.Key, dttype.GetClrType(f.field_type), d.Value));
            parameters.AddRange(resultData);

            var resultKeyOriginal = (from d in keyOriginal
                                     from f in allFields
                                     where (d.Key == f.field_name)
                                     select new DBParameter(d.Key + "_old", dttype.GetClrType(f.field_type), d.Value));

            parameters.AddRange(resultKeyOriginal);

            var resultKeyNew = (from d in newKey
                                from f in allFields
                                where (d.Key == f.field_name)
                                select new DBParameter(d.Key + "_new", dttype.GetClrType(f.field_type), d.Value));

            parameters.AddRange(resultKeyNew);

            return parameters;
        }


        /// <summary>
        /// Loads an assembly from a fixed file path, creates
        /// TestValidationLibrary.MyCustomValidation, and calls its Validate method with a sample
        /// user list.
        /// </summary>
        public void LoadAssembly()
        {

            // Path of the assembly
            string path = @"D:\Works\ERP\Development\UnitTesting\TestValidationLibrary\bin\Debug\TestValidationLibrary.dll";
            // Load the assembly
            System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(path);

            // Get the type to use.
            Type myType = asm.GetType("TestValidationLibrary.MyCustomValidation");

            // Create an instance of the type.
            object obj = Activator.CreateInstance(myType);


            Type tp = obj.GetType();
            // Get the method to call.
            System.Reflection.MethodInfo method = tp.GetMethod("Validate");
            List<V_DataCollection> userData = new List<V_DataCollection>();

            userData.Add(new V_DataCollection { Key = "empid", Value = "00001001" });
            userData.Add(new V_DataCollection { Key = "instance", Value = "0000r" });
            List<SolreraMessage> messages = new List<SolreraMessage>();

            // The argument order must match the Validate signature, or Invoke throws.
            object[] args = new object[] { 5, userData, messages };

            // The return value is not used.
            object result = method.Invoke(obj, args);
        }

        /// <summary>
        /// Empties the shared field lists without setting them to null, so any builder called
        /// afterwards finds no fields and returns no parameters.
        /// </summary>
        public void Dispose()
        {
            if (StructurFields != null)
            {
                StructurFields.Clear();
            }

            if (FieldRefs != null)
            {
                FieldRefs.Clear();
            }
        }

        /// <summary>
        /// Creates a MessageDictionary for the given login, package, code, language and sequence,
        /// and returns its message; the three ref strings are passed through to be filled there.
        /// </summary>
        public SolreraMessage GetMessage(string userLogin, string packageName, string messagecode, string language, int sequence, ref string defaultType, ref string systemtype, ref string Message)
        {
            MessageDictionary msgDic = new MessageDictionary(userLogin, packageName, messagecode, language, sequence);
            return msgDic.GetMessage(ref defaultType, ref systemtype, ref Message);
            
        }
    }
}
