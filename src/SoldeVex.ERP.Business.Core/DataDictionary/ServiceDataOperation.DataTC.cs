/*
 * Writes a row dictionary into the database with parameterised update or insert statements. Each
 * method first swaps the values stored under the current period start and end keys for the new
 * ones. It then hands the pairs to BuildUpdateQuery or BuildInsertQuery, which fill the query text
 * by ref and return the parameters that dbaccess.ExecuteNonQuery runs.
 */
#region Using Directives

using System;
using System.Linq;
using System.ServiceModel;

using SoldeVex.Core.Util;
using SoldeVex.ERP.Business.ICore.DataDictionary;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using System.Collections.Generic;
using System.Data;

#endregion

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public partial class ServiceDataOperation : Authentication, IDisposable, IServiceDataOperation, IMessageDictionary
    {
        /// <summary>
        /// Builds three key-matched lists from item and runs one update statement: the old values,
        /// the new values and the keys found in updatedData.
        /// </summary>
        public void UpdateDataTC(List<V_DataCollection> _allKeysAndData, Dictionary<string, object> item, string _currentPeriodStart, string _currentPeriodEnd, string new_start, string new_end, List<V_DataCollection> updatedData)
        {
            // Keeps item's pairs whose key appears in _allKeysAndData, with their old values. A
            // key listed twice in _allKeysAndData yields two entries.
            var existingData = item.SelectMany(x => _allKeysAndData, (x, f) => new { x, f })
                            .Where(a => a.x.Key == a.f.Key)
                            .Select(a => new V_DataCollection() { Key = a.x.Key, Value = a.x.Value }).ToList();

            var newKeys = new List<V_DataCollection>();
            foreach (var data in item)
            {
                var value = data.Value;
                // End is tested before start, so if both names are the same key, new_end wins;
                // AddDataTC tests them the other way round.
                if (data.Key == _currentPeriodEnd)
                {
                    value = new_end;
                }
                else if (data.Key == _currentPeriodStart)
                {
                    value = new_start;
                }
                newKeys.Add(new V_DataCollection() { Key = data.Key, Value = value });
            }

            // For item {Code:7, PStart:old}, a start key of PStart, new_start X, and
            // _allKeysAndData holding only PStart: existingData is [PStart:old], and this yields
            // [PStart:X].
            var updateData = existingData.SelectMany(x => newKeys, (x, y) => new { x, y })
                            .Where(a => a.x.Key == a.y.Key)
                            .Select(a => a.y);

            // Pairs come from item, but only for keys that updatedData also holds.
            var updatedKeys = item.SelectMany(x => updatedData, (x, f) => new { x, f })
                            .Where(a => a.x.Key == a.f.Key)
                            .Select(a => new V_DataCollection() { Key = a.x.Key, Value = a.x.Value }).ToList();

            string query = string.Empty;

            // query is empty until BuildUpdateQuery fills it through ref.
            DBParameter[] dbParameters = BuildUpdateQuery(existingData, updateData.ToList(), updatedKeys, ref query).ToArray();
            DBParameter[] dbparam = new DBParameter[0];
            string _error = string.Empty;

            dbaccess.ExecuteNonQuery(dbParameters, ref dbparam, true, query, ref _error);
        }

        public void AddDataTC(List<V_DataCollection> _allKeysAndData, Dictionary<string, object> item, string _currentPeriodStart, string _currentPeriodEnd, string new_start, string new_end)
        {
            SolreraMessage solreraMessage = new SolreraMessage();
            try
            {
                var newDict = new List<V_DataCollection>();
                foreach (var data in item)
                {
                    var value = data.Value;
                    if (data.Key == _currentPeriodStart)
                    {
                        value = new_start;
                    }
                    else if (data.Key == _currentPeriodEnd)
                    {
                        value = new_end;
                    }
                    newDict.Add(new V_DataCollection() { Key = data.Key, Value = value });
                }


                DBParameter[] dbparam = new DBParameter[0];
                string error = string.Empty;
                string strQuery = string.Empty;
                // Every pair in item is inserted, with no match against _allKeysAndData.
                DBParameter[] dbParameters = BuildInsertQuery(newDict, ref strQuery).ToArray();

                dbaccess.ExecuteNonQuery(dbParameters, ref dbparam, true, strQuery, ref error);

            }
            catch (Exception e)
            {

                solreraMessage.text = e.Message;
                throw;

            }

        }
    }
}
