/*
 * Reads field reference rows for one instance, package and status, and maps each row onto a
 * V_FieldRefs object by matching column names to properties. The instance id is fixed at
 * construction and used in every query, while one DbAccess object serves the instance until the
 * finalizer closes its transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using SoldeVex.Core.Utility;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using SoldeVex.ERP.Business.ICore.DataDictionary;

using SoldeVex.ERP.Business.ICore;
namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public partial class ServiceDataOperation : Authentication, IDisposable, IServiceDataOperation, IMessageDictionary
    {
        /// <summary>
        /// Explicit values 0, 1 and 2 keep the numbers stable if members are reordered.
        /// </summary>
        public enum ActionType
        {
            Create = 0,
            Update = 1,
            Delete = 2
        }
    }
    public class FieldRefDictionary
    {
        #region Global Variable
        SoldeVex.ERP.Data.Access.DbAccess dbaccess;
        private string InstanceID;
        public FieldRefDictionary(string instanceId)
        {
            dbaccess = new DbAccess();
            InstanceID = instanceId;
        }
        /// <summary>
        /// Runs only when the garbage collector finalizes the object, so the close happens at no
        /// fixed time.
        /// </summary>
        ~FieldRefDictionary()
        {
            dbaccess.CloseTransaction();
        }
        #endregion
        #region Get source fields referances details
        public enum Status
        {
            A ,
            M ,
            B
        };
        /// <summary>
        /// Status is compared as an exact string against the status column.
        /// </summary>
        public List<V_FieldRefs> GetFieldRefs(string package_name, string tablename, string status)
        {
            List<V_FieldRefs> _data = new List<V_FieldRefs>();
            string _errMsg = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder("SELECT * FROM dbo.core_data_dict_fieldref \t ");
                sb.Append(" WHERE instance=@instance AND package_name=@package_name AND  status=@status");
                DBParameter[] parms = new DBParameter[] { new DBParameter() { ParameterName = "@instance", DbType=DbType.String, Value =InstanceID},
                            new DBParameter() { ParameterName = "@package_name", DbType = DbType.String, Value = package_name },
                           new DBParameter() {ParameterName = "@status", DbType = DbType.String, Value = status}};
                DBParameter[] outputParameter = new DBParameter[] { };
                var reader = dbaccess.ExecuteReader(parms, ref outputParameter, false, sb.ToString(), ref _errMsg);
                using (reader)
                {
                    // The query text was already passed to ExecuteReader, so the builder can be
                    // emptied.
                    sb.Clear();
                    V_FieldRefs _fr;
                    while (reader.Read())
                    {
                        _fr = new V_FieldRefs();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var pName = reader.GetName(i);
                            // Matching is case-sensitive, so a column named "Status" fills only a
                            // property spelled exactly "Status".
                            var prop = _fr.GetType().GetProperty(pName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                            if (null != prop && prop.CanWrite)
                            {
                                // A NULL column leaves the property at its default, for example
                                // null for a string.
                                if (reader[pName] != DBNull.Value)
                                {
                                    // A column type that the property cannot accept throws here,
                                    // which stops reading at that row.
                                    prop.SetValue(_fr, reader[pName], null);
                                }
                            }
                        }
                        _data.Add(_fr);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message stays local, so callers get whatever rows were added before the
                // failure, possibly none.
                _errMsg = ex.Message;
            }
            return _data;
        }
        #endregion
    }
}
