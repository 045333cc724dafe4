/*
 * Builds a single SELECT from a table name, a column expression and a filter, binds the filter's
 * placeholders to numbered parameters, and returns the scalar result. Placeholders such as {0} or
 * '{0}' become @p0, @p1 and so on, in the order the values are supplied.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SoldeVex.ERP.Data;
using SoldeVex.ERP.Data.Access;
using System.Dynamic;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public class ValidationTable : IDisposable
    {
        public System.Text.StringBuilder Query;

        DbAccess dbaccess;
        DBParameter[] parameters;

        public ValidationTable(string tableName, string field,string filter, string[] _params)
        {
            dbaccess = new DbAccess();
            Query =new System.Text.StringBuilder(" SELECT " + field);
            Query.Append(" FROM ");
            Query.Append(tableName);
            Query.Append(" WHERE ");
            parameters = _params == null ? new DBParameter[0] : _params.Select((p, i) => new DBParameter("@p" + i, p)).ToArray();
            // Quotes around placeholders are stripped before formatting. With two values, "code =
            // '{0}' AND lang = {1}" becomes "code = @p0 AND lang = @p1".
            string filterString = string.Format(Regex.Replace(filter, @"'(\{\d+\})'", "$1"), parameters.Select(p => (object)p.ParameterName).ToArray());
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

            DBParameter[] param = new DBParameter[]
            {
                
            };

            result = dbaccess.ExecuteScalar(parameters, ref param, false, this.Query.ToString(), ref errQuery);


            return result;
        }

        public void Dispose()
        {
            this.Query.Clear();           
        }
    }
}
