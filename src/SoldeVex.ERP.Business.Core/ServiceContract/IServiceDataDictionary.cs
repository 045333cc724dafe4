/*
 * Declares a WCF contract for data-dictionary grids: Init takes the instance, package and table
 * names, while GetPrimaryKeys and InsertRecordGrid take no table name of their own.
 */
using System.Collections.Generic;
using System.ServiceModel;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;

namespace SoldeVex.ERP.Business.Core.ServiceContract
{
    [ServiceContract]
    public interface IServiceDataDictionary
    {
        [OperationContract]
        void Init(string instanceid, string packagename, string tablename);

        [OperationContract]
        List<V_StructureField> GetPrimaryKeys();

        [OperationContract]
        SolreraResult InsertRecordGrid(List<List<V_DataCollection>> create, List<List<V_DataCollection>> recordOriginalKeys, List<List<V_DataCollection>> recordNewKeys, List<List<V_DataCollection>> updatedRows, List<List<V_DataCollection>> deletedKeys);

        /// <summary>
        /// Rows come back in the data list of a generic SolreraResult rather than through a ref
        /// parameter.
        /// </summary>
        [OperationContract]
        SolreraResult<V_GridData> LoadRecordGrid2(string instance);
    }
}
