/*
 * Exposes data dictionary operations as a WCF service backed by one ServiceDataOperation and one
 * DbAccess created together. Init must run first: it loads the table definition from the PlugIns
 * folder, and the later calls read or save through that state. InsertRecordGrid wraps a single
 * SaveChange of created, rekeyed, updated and deleted rows in a transaction that is committed only
 * when no messages come back. LoadRecordGrid2 reads try_emp_main directly and maps each row to a
 * V_GridData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using SoldeVex.ERP.Business.Core.DataDictionary;
using SoldeVex.ERP.Business.Core.ServiceContract;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using SoldeVex.ERP.Data.Access;
using System.Data;

namespace SoldeVex.ERP.Business.Core
{
    /// <summary>
    /// One service object serves every client, one call at a time, so the fields below and whatever
    /// Init loads are shared by all callers.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class ServiceDataDictionaryImplementation : IServiceDataDictionary
    {
        ServiceDataOperation dataDicOperation;
        DbAccess dbaccess ;
        string language = "en";
        string status = "A";

        public ServiceDataDictionaryImplementation()
        {
            dbaccess = new DbAccess();
            dataDicOperation = new ServiceDataOperation(dbaccess);
        }

        /// <summary>
        /// Closes any open transaction when the object is finalized.
        /// </summary>
        ~ServiceDataDictionaryImplementation()
        {
            dbaccess.CloseTransaction();
            GC.Collect();
        }

        public void Init(string instanceid, string packagename, string tablename)
        {
            // Builds the plugin root with a trailing separator, for example a base of C:\app\
            // gives C:\app\PlugIns\.
            string rootServiceDirectory = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIns") + System.IO.Path.DirectorySeparatorChar;
            // Always initializes as "admin" with the fixed status "A" and language "en".
            dataDicOperation.Init("admin", rootServiceDirectory, instanceid, packagename, tablename, status, language);
        }

        /// <summary>
        /// Returns the structure fields that Init loaded; before Init this depends on
        /// ServiceDataOperation's initial state.
        /// </summary>
        public List<V_StructureField> GetPrimaryKeys()
        {
            return dataDicOperation.StructurFields;
        }

        /// <summary>
        /// Each outer list is a set of rows, and each row is a list of V_DataCollection values;
        /// original and new keys are passed separately so rows can be rekeyed.
        /// </summary>
        public SolreraResult InsertRecordGrid(List<List<V_DataCollection>> create, List<List<V_DataCollection>> recordOriginalKeys, List<List<V_DataCollection>> recordNewKeys, List<List<V_DataCollection>> updatedRows, List<List<V_DataCollection>> deletedKeys)
        {
            SolreraResult result = new SolreraResult();
            string msg = string.Empty;
            SequenceAction SequenceAction = SequenceAction.Create_Update_Delete;
            try
            {
                dbaccess.BeginTransaction();
                result = dataDicOperation.SaveChange(create, recordOriginalKeys, recordNewKeys, updatedRows, deletedKeys, SequenceAction, false);
                // Any returned message, not only errors, rolls the whole batch back, so a save
                // either applies completely or not at all.
                if (result.messages.Count == 0) 
                    dbaccess.CommitTransaction();
                else
                    dbaccess.RollBackTransaction();                
            }
            catch (Exception exc)
            {
                msg = exc.Message;
                // An exception replaces any earlier messages with one error entry of type "E"
                // holding the exception text.
                result.messages = new List<SolreraMessage>() { new SolreraMessage() { type = "E", text = msg } };
                dbaccess.RollBackTransaction();
            }
            finally
            {
                // Runs whether the save succeeded or failed, so the operation is disposed and the
                // transaction closed after every call.
                dataDicOperation.Dispose();
                dbaccess.CloseTransaction();
            }
            return result;
        }        

        #region Other Method

        public SolreraResult<V_GridData> LoadRecordGrid2(string instance)
        {
            SolreraResult<V_GridData> result = new SolreraResult<V_GridData>();
            V_GridData vGridData = new V_GridData();
            string msg = string.Empty;
            try
            {
                StringBuilder query = new StringBuilder();
                query.Append(" SELECT * FROM try_emp_main  WITH(NOLOCK) ");

                DBParameter[] dbParameters = new DBParameter[] {  };
                DBParameter[] returnParameter = new DBParameter[] { };

                List<Dictionary<string, object>> dics = dbaccess.ExecuteToDictionary(dbParameters,ref returnParameter,false,query.ToString(), ref msg);
                
                // Every column is converted with ToString, so dates and numbers reach the client
                // as text in the server's format.
                List<V_GridData> list = dics.Select(x => new V_GridData()
                {
                    empid = x["empid"].ToString(),
                    employee_name = x["employee_name"].ToString(),
                    end_date = x["end_date"].ToString(),
                    instance = x["instance"].ToString(),
                    sequence = x["sequence"].ToString(),
                    start_date = x["start_date"].ToString()
                }).ToList();

                result.data = list;
                // Set only on success; after an exception the result keeps its defaults with no
                // data.
                result.success = true;
            }
            catch (Exception exc)
            {
                msg = exc.Message;
            }
            return result;
        }
        #endregion Other Method
    }
}
