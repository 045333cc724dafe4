/*
 * Reads domain definitions from core_data_dict_domain for one instance, fixed at construction, and
 * maps each row to a V_Domain. GetDomain filters by instance, package name, domain name and
 * status, all passed as query parameters, and streams the rows through an IDataReader. NULL
 * columns become an empty string for text properties and 0 for integer ones. The DbAccess is
 * created in the constructor and its transaction is closed from the finalizer.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using SoldeVex.ERP.Data;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using SoldeVex.ERP.Data.Access;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public class DomainDictionary
    {
        #region Enums
        /// <summary>
        /// Filter values for the status column. GetDomain sends the member name itself, so Status.M
        /// is compared as the string "M".
        /// </summary>
        public enum Status
        {
            A,
            M,
            B
        }
        #endregion Enums

        /// <summary>
        /// Created once per DomainDictionary and reused by every GetDomain call on it.
        /// </summary>
        private DbAccess dbaccess;
        private string InstanceID;

        #region Constructor
        public DomainDictionary(string instanceId)
        {
            dbaccess = new DbAccess();
            InstanceID = instanceId;
        }

        /// <summary>
        /// The finalizer runs on the garbage collector's finalizer thread at an unpredictable time,
        /// not when GetDomain returns.
        /// </summary>
        ~DomainDictionary()
        {
            this.dbaccess.CloseTransaction();
        }
        #endregion Constructor

        #region Public Methods

        #region GetData
        /// <summary>
        /// Returns an empty list, never null, when no row matches, and one V_Domain per matching
        /// row otherwise.
        /// </summary>
        public List<V_Domain> GetDomain(string package_name, string domain_name, DomainDictionary.Status status)
        {
            List<V_Domain> lstDomain = new List<V_Domain>();
            string errMsg = string.Empty;
            try
            {

                StringBuilder sbQry = new StringBuilder(
                   @"SELECT 	package_name, 	domain_name, 	status, 	build_system, 	build_custom, 	is_transported, 	system_type, 	data_type, 	data_length, 	data_decimals, 	default_value, 	char_case, 	conversion_function, 	is_masked, 	is_compressed, 	is_encrypted, 	val_table, 	val_min_length, 	val_max_length, 	val_min_value, 	val_max_value, 	val_regex "
                 + " FROM core_data_dict_domain WITH(NOLOCK) ");
                // All four conditions are ANDed as exact equality, with no wildcard matching.
                sbQry.Append(" WHERE instance=@instance AND package_name=@package_name AND domain_name=@domain_name AND status=@status");

                DBParameter[] inputParam = new DBParameter[] 
                {
                    new DBParameter() { ParameterName = "@instance", DbType = DbType.String, Value = InstanceID },
                    new DBParameter() { ParameterName = "@package_name", DbType = DbType.String, Value = package_name },
                    new DBParameter() { ParameterName = "@domain_name", DbType = DbType.String, Value = domain_name },
                    new DBParameter() { ParameterName = "@status", DbType = DbType.String, Value = status.ToString() }
                };

                DBParameter[] param = new DBParameter[]
                {
                };

                using (IDataReader Reader = this.dbaccess.ExecuteReader(inputParam, ref param, false, sbQry.ToString(), ref errMsg))
                {
                    // The query text has already been copied out by ToString, so clearing the
                    // builder does not affect the running reader.
                    sbQry.Clear();
                    while (Reader.Read())
                    {
                        V_Domain rDom = new V_Domain();
                        rDom.PackageName = Reader["package_name"] != DBNull.Value ? Reader["package_name"].ToString() : string.Empty;
                        rDom.DomainName = Reader["domain_name"] != DBNull.Value ? Reader["domain_name"].ToString() : string.Empty;
                        rDom.Status = Reader["status"] != DBNull.Value ? Convert.ToString(Reader["status"]) : string.Empty;
                        // Integer columns go through Convert.ToInt32, which throws on out-of-range
                        // or non-numeric values. That exception reaches the catch below and is
                        // rethrown.
                        rDom.BuildSystem = Reader["build_system"] != DBNull.Value ? Convert.ToInt32(Reader["build_system"]) : 0;
                        rDom.BuildCustom = Reader["build_custom"] != DBNull.Value ? Convert.ToInt32(Reader["build_custom"]) : 0;
                        rDom.IsTransported = Reader["is_transported"] != DBNull.Value ? Reader["is_transported"].ToString() : string.Empty;
                        rDom.SystemType = Reader["system_type"] != DBNull.Value ? Reader["system_type"].ToString() : string.Empty;
                        rDom.DataType = Reader["data_type"] != DBNull.Value ? Reader["data_type"].ToString() : string.Empty;
                        rDom.DataLength = Reader["data_length"] != DBNull.Value ? Convert.ToInt32(Reader["data_length"]) : 0;
                        rDom.DataDecimals = Reader["data_decimals"] != DBNull.Value ? Convert.ToInt32(Reader["data_decimals"]) : 0;
                        rDom.DefaultValue = Reader["default_value"] != DBNull.Value ? Reader["default_value"].ToString() : string.Empty;
                        rDom.CharCase = Reader["char_case"] != DBNull.Value ? Reader["char_case"].ToString() : string.Empty;
                        rDom.ConversionFunction = Reader["conversion_function"] != DBNull.Value ? Reader["conversion_function"].ToString() : string.Empty;
                        rDom.IsMasked = Reader["is_masked"] != DBNull.Value ? Reader["is_masked"].ToString() : string.Empty;
                        rDom.IsCompressed = Reader["is_compressed"] != DBNull.Value ? Reader["is_compressed"].ToString() : string.Empty;
                        rDom.Is_Encrypted = Reader["is_encrypted"] != DBNull.Value ? Reader["is_encrypted"].ToString() : string.Empty;
                        rDom.Val_table = Reader["val_table"] != DBNull.Value ? Reader["val_table"].ToString() : string.Empty;
                        // Length and value bounds stay as strings, so callers must parse them; a
                        // NULL val_min_value becomes "" rather than 0.
                        rDom.Val_min_length = Reader["val_min_length"] != DBNull.Value ? Reader["val_min_length"].ToString() : string.Empty;
                        rDom.Val_max_length = Reader["val_max_length"] != DBNull.Value ? Reader["val_max_length"].ToString() : string.Empty;
                        rDom.Val_min_value = Reader["val_min_value"] != DBNull.Value ? Reader["val_min_value"].ToString() : string.Empty;
                        rDom.Val_max_value = Reader["val_max_value"] != DBNull.Value ? Reader["val_max_value"].ToString() : string.Empty;
                        rDom.Val_regex = Reader["val_regex"] != DBNull.Value ? Reader["val_regex"].ToString() : string.Empty;
                        lstDomain.Add(rDom);
                    }
                    Reader.Close();
                }
            }
            catch (Exception rEx)
            {
                // The message is stored only in the local errMsg, and throw; rethrows the original
                // exception with its stack trace.
                errMsg = rEx.Message;
                throw;
            }
            return lstDomain;
        }
        #endregion GetData

        #endregion Public Methods

    }
}
