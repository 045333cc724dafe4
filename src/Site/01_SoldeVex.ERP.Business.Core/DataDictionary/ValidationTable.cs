using System;
using System.Data;
using System.Linq;
using System.Text;
using SoldeVex.ERP.Data;
using SoldeVex.ERP.Data.Access;
using System.Dynamic;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public class ValidationTable : IDisposable
    {
        public System.Text.StringBuilder Query;

        DbAccess dbaccess;

        public ValidationTable(string tableName, string field,string filter, string[] _params)
        {
            dbaccess = new DbAccess();
            Query =new System.Text.StringBuilder(" SELECT " + field);
            Query.Append(" FROM ");
            Query.Append(tableName);
            Query.Append(" WHERE ");
            string[] safeParams = _params == null ? null : _params.Select(p => p == null ? null : p.Replace("'", "''")).ToArray();
            string filterString = string.Format(filter, safeParams);
            Query.Append(filterString);   
        }

        ~ValidationTable() 
        {
            this.dbaccess.CloseTransaction();
        }

        public Object Execute()
        {            
            string errQuery = string.Empty;
            object result = null;

            DBParameter[] inputQuery = new DBParameter[] 
            {
                
            };

            DBParameter[] param = new DBParameter[]
            {
                
            };

            result = dbaccess.ExecuteScalar(inputQuery, ref param, false, this.Query.ToString(), ref errQuery);


            return result;
        }

        public void Dispose()
        {
            this.Query.Clear();           
        }
    }
}
