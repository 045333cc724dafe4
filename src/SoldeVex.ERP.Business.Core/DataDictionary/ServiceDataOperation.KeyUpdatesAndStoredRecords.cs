/*
 * Checks key presence for record edits and builds read queries against the table described by
 * StructurFields. ValidateKeyUpdates looks only at the first row of the original and new record
 * lists and adds an error message for each side that carries no key field. The three getData
 * methods share one shape: they pair incoming keys with field definitions to build typed
 * parameters, select every field of type "P" in seq order from TableName with NOLOCK, and filter
 * on the supplied keys other than DITEM and the two range keys. They differ only in how DITEM is
 * used: ignored, matched by equality, or excluded by inequality.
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
    public partial class ServiceDataOperation : Authentication, IDisposable, IServiceDataOperation,IMessageDictionary
    {
        /// <summary>
        /// Validate keyupdate
        /// </summary>
        /// <param name="recordoriginal"></param>
        /// <param name="recordNew"></param>
        /// <returns></returns>
        public List<SolreraMessage> ValidateKeyUpdates(List<List<V_DataCollection>> recordoriginal, List<List<V_DataCollection>> recordNew)
        {
            List<SolreraMessage> messages = new List<SolreraMessage>();
            // Only the first row of each list is checked, and an empty outer list throws on
            // indexing.
            List<V_DataCollection> original = recordoriginal[0];
            List<V_DataCollection> New = recordNew[0];

            // A field counts as a key only when its is_key flag is exactly "Y".
            var _allFieldPK = StructurFields.Where(a => a.is_key == "Y");
            // Yields one name per incoming entry whose Key matches a key field, so repeated keys
            // count more than once; only zero versus non-zero matters below.
            var originalKeyFields = from t in original
                     from y in _allFieldPK
                     where t.Key == y.field_name
                     select y.field_name;
            var newKeyFields = from t in New
                     from y in _allFieldPK
                     where t.Key == y.field_name
                     select y.field_name;
            // Both checks run independently, so with no key on either side the list holds two
            // errors, and an empty list means the keys passed.
            if (originalKeyFields.Count() == 0)
            {
                messages.Add(new SolreraMessage()
                {
                    type = "E",
                    package = PackageName,
                    sequence = 0,
                    text = "Original Key Not Exist"
                }
                );
            }
            if (newKeyFields.Count() == 0)
            {
                messages.Add(new SolreraMessage()
                {
                    type = "E",
                    package = PackageName,
                    sequence = 0,
                    text = "New Key Not Exist"
                }
                );
            }

            return messages;
        }
        /// <summary>
        /// get all data not filter
        /// </summary>
        /// <param name="dataKeys"></param>
        /// <param name="keyStart"></param>
        /// <param name="keyEnd"></param>
        /// <param name="keSeq"></param>
        /// <returns></returns>
        public List<Dictionary<string, object>> getDataAllInTable(List<V_DataCollection> dataKeys, string keyStart, string keyEnd, string keSeq)
        {
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();

            // Only fields typed "P" are selected, in seq order: fields A (seq 1, P), B (seq 2, X)
            // and C (seq 3, P) give the column list "A,C".
            var _allFields = StructurFields.OrderBy(a => a.seq).Where(a => a.field_type == "P");
            string sysMessage = string.Empty;
            DataType dttype = new DataType(StructurFields);
            // Joins incoming keys to field definitions so each parameter takes the SQL type of its
            // field; a key with no matching field gets no parameter.
            var dataKeys2 = (from d in dataKeys
                             from f in StructurFields
                             where d.Key == f.field_name
                             select new { d, f }).ToArray();
            // Parameters are built for every matched key, including DITEM and range-key entries
            // that match a field, even though those keys are left out of the WHERE text below.
            DBParameter[] dkeys = dataKeys2.Select(e => new DBParameter()
            {
                ParameterName = "@" + e.d.Key,
                DbType = dttype.getSQLType(e.f.data_type),
                Value = e.d.Value

            }).ToArray();
            // No output parameters are expected, and the empty array is passed by reference.
            DBParameter[] outParameters = new DBParameter[0];
            StringBuilder strSQL = new StringBuilder();
            string fn = string.Join(",", _allFields.Select(t => t.field_name));
            strSQL.Append("SELECT " + fn + " FROM [" + TableName + "]  ");
            strSQL.Append(" WITH (NOLOCK) WHERE ");
            // The WHERE filter keeps keys that are not DITEM, not keyStart, not keyEnd and that
            // name a known field.
            var data = dataKeys.Where(a => a.Key != "DITEM" && a.Key != keyStart && a.Key != keyEnd && StructurFields.Any(f => f.field_name == a.Key));
            int i = 0;
            // The counter is compared with the filtered count so AND goes only between conditions:
            // keys CO and DOC give "CO=@CO AND DOC=@DOC".
            foreach (var t in data)
            {
                i++;
                strSQL.Append(t.Key + "=@" + t.Key);
                if (i < data.Count())
                {
                    strSQL.Append(" AND ");
                }
            }

            // sysMessage receives the data layer's message but is not passed back to the caller;
            // only the rows, one dictionary per row, are returned.
            res = dbaccess.ExecuteToDictionary(dkeys, ref outParameters, true, strSQL.ToString(), ref sysMessage);
            return res;
        }

        /// <summary>
        /// gets the current.
        /// </summary>
        /// <param name="dataKeys">The data keys.</param>
        /// <param name="keyStart">The key start.</param>
        /// <param name="keyEnd">The key end.</param>
        /// <param name="keSeq">The ke seq.</param>
        /// <returns></returns>
        public List<Dictionary<string, object>> getDataCurrent(List<V_DataCollection> dataKeys, string keyStart, string keyEnd, string keSeq)
        {
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
            var _allFields = StructurFields.OrderBy(a => a.seq).Where(a => a.field_type == "P");
            string sysMessage = string.Empty;
            DataType dttype = new DataType(StructurFields);
            var dataKeys2 = (from d in dataKeys
                             from f in StructurFields
                             where d.Key == f.field_name
                             select new { d, f }).ToArray();
            DBParameter[] dkeys = dataKeys2.Select(e => new DBParameter()
            {
                ParameterName = "@" + e.d.Key,
                DbType = dttype.getSQLType(e.f.data_type),
                Value = e.d.Value

            }).ToArray();
            DBParameter[] outParameters = new DBParameter[0];
            StringBuilder strSQL = new StringBuilder();
            string fn = string.Join(",", _allFields.Select(t => t.field_name));
            strSQL.Append("SELECT " + fn + " FROM [" + TableName + "]  ");
            strSQL.Append(" WITH (NOLOCK) WHERE ");
            var data = dataKeys.Where(a => a.Key != "DITEM" && a.Key != keyStart && a.Key != keyEnd && StructurFields.Any(f => f.field_name == a.Key));
            // DITEM entries are collected separately and form a bracketed group after the key
            // conditions.
            var data1 = dataKeys.Where(a => a.Key == "DITEM");
            int i = 0;
            foreach (var t in data)
            {
                i++;
                strSQL.Append(t.Key + "=@" + t.Key);
                if (i < data.Count())
                {
                    strSQL.Append(" AND ");
                }
            }
            // The group is joined to the key conditions with AND, so the row must also match the
            // given item.
            strSQL.Append(" AND  (");
            i = 0;
            // Tracing two keys and one DITEM entry: i becomes 1, 1 > 2 is false, no joiner is
            // written, and the text ends "CO=@CO AND DOC=@DOC AND ( [DITEM]=@DITEM )".
            foreach (var t in data1)
            {
                i++;
                strSQL.Append(" [" + t.Key + "]=@" + t.Key + " ");
                if (i > data.Count())
                {
                    strSQL.Append(" AND ");
                }
            }
            strSQL.Append(" )");


            // Returns the rows matching both the keys and the given item, one dictionary per row.
            res = dbaccess.ExecuteToDictionary(dkeys, ref outParameters, true, strSQL.ToString(), ref sysMessage);
            return res;
        }

        /// <summary>
        /// get all data not filter
        /// </summary>
        /// <param name="dataKeys"></param>
        /// <param name="keyStart"></param>
        /// <param name="keyEnd"></param>
        /// <param name="keSeq"></param>
        /// <returns></returns>
        public List<Dictionary<string, object>> getDataAllforUpdate(List<V_DataCollection> dataKeys, string keyStart, string keyEnd, string keSeq)
        {
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
            var _allFields = StructurFields.OrderBy(a => a.seq).Where(a => a.field_type == "P");
            string sysMessage = string.Empty;
            DataType dttype = new DataType(StructurFields);
            var dataKeys2 = (from d in dataKeys
                             from f in StructurFields
                             where d.Key == f.field_name
                             select new { d, f }).ToArray();
            DBParameter[] dkeys = dataKeys2.Select(e => new DBParameter()
            {
                ParameterName = "@" + e.d.Key,
                DbType = dttype.getSQLType(e.f.data_type),
                Value = e.d.Value

            }).ToArray();
            DBParameter[] outParameters = new DBParameter[0];
            StringBuilder strSQL = new StringBuilder();
            string fn = string.Join(",", _allFields.Select(t => t.field_name));
            strSQL.Append("SELECT " + fn + " FROM [" + TableName + "]  ");
            strSQL.Append(" WITH (NOLOCK) WHERE ");
            var data = dataKeys.Where(a => a.Key != "DITEM" && a.Key != keyStart && a.Key != keyEnd && StructurFields.Any(f => f.field_name == a.Key));
            // Same layout as getDataCurrent, but the DITEM group uses <> so the query returns the
            // other rows sharing the same keys, leaving out the item being edited.
            var data2 = dataKeys.Where(a => a.Key == "DITEM");
            int i = 0;
            foreach (var t in data)
            {
                i++;
                strSQL.Append(t.Key + "=@" + t.Key);
                if (i < data.Count())
                {
                    strSQL.Append(" AND ");
                }
            }
            strSQL.Append(" AND  (");
            i = 0;
            // Each DITEM entry adds a "[DITEM]<>@DITEM" condition, and every such entry is bound
            // to the same @DITEM parameter name.
            foreach (var t in data2)
            {
                i++;
                strSQL.Append(" [" + t.Key + "]<>@" + t.Key + " ");
                // The joiner here is OR and is written only when the entry counter exceeds the
                // number of key conditions; with one DITEM and at least one key none is written.
                if (i > data.Count())
                {
                    strSQL.Append(" OR ");
                }
            }
            strSQL.Append(" )");
            // The rows come back as one dictionary per row with the "P" fields as keys, in the
            // same form as the other two queries.
            res = dbaccess.ExecuteToDictionary(dkeys, ref outParameters, true, strSQL.ToString(), ref sysMessage);
            return res;
        }

    }

}
