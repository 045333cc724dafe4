/*
 * Prepares deletion of a row from a period-based table by closing the gap the row would leave in
 * its key's timeline. From the incoming field values it reads the period start, end and sequence
 * columns and splits the remaining fields into key and non-key lists. It then loads matching rows
 * through getDataCurrent and getDataAllforUpdate, finds an adjacent neighbour, and stretches that
 * neighbour over the deleted span via UpdateDataTC. The outcome is reported only through
 * can_delete and those updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.Core.Utility;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using SoldeVex.ERP.Data.Access;
using SoldeVex.Core.Util;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public partial class ServiceDataOperation
    {
        /// <summary>
        /// helper untuk metode delete TC
        /// </summary>
        /// <param name="data">representasi kolom field dari sebuah row yg akan dihapus</param>
        /// <param name="can_delete">1 : boleh hapus lgsg, 0 : hrs mempengaruhi row lain (merubah tgl krn pake endetive)</param>
        /// <returns></returns>
        public List<DBParameter> HelperDeleteTC(List<V_DataCollection> data, ref int can_delete)
        {
            var listDateField = StructurFields.OrderBy(a => a.seq).Where(a => a.field_type == "P");

            // SingleOrDefault throws if data holds the same column name more than once, so each
            // period column must appear at most once.
            var _currentPeriodStart = data.SingleOrDefault(a => a.Key == Structure.period_start_date_field).Key;
            var _currentPeriodEnd = data.SingleOrDefault(a => a.Key == Structure.period_end_date_field).Key;
            var _currentPeriodSequence = data.SingleOrDefault(a => a.Key == Structure.period_sequence_field).Key;

            var _currentPeriodStart_value = data.SingleOrDefault(a => a.Key == Structure.period_start_date_field).Value;
            var _currentPeriodEnd_value = data.SingleOrDefault(a => a.Key == Structure.period_end_date_field).Value;
            var _currentPeriodSequence_value = data.SingleOrDefault(a => a.Key == Structure.period_sequence_field).Value;

            // Pairs each incoming value with the structure fields flagged is_key "Y", keeping
            // values whose Key names such a field. These key values identify the row and its
            // siblings in the timeline.
            var _keyList = data.SelectMany(d => StructurFields.Where(a => a.is_key == "Y"), (d, t) => new { d, t }).Where(a => a.d.Key == a.t.field_name).Select(a => a.d);
            // Keeps the values for non-key fields, which UpdateDataTC receives when rewriting the
            // neighbour.
            var _allDateList = data.SelectMany(d => StructurFields.Where(a => a.is_key != "Y"), (d, t) => new { d, t }).Where(a => a.d.Key == a.t.field_name).Select(a => a.d);

            int periodStart = Convert.ToInt32(_currentPeriodStart_value);
            int periodEnd = Convert.ToInt32(_currentPeriodEnd_value);
            DateTime currentStartDate = dateTimeConverter.SAPDateToDateTime(Convert.ToInt32(_currentPeriodStart_value));
            DateTime currentEndDate = dateTimeConverter.SAPDateToDateTime(Convert.ToInt32(_currentPeriodEnd_value));

            // These are the dates a touching neighbour must have. For a row spanning 10 to 20
            // January, the previous row must end on 9 January, or the next row must start on 21
            // January.
            var _sdt_min1 = dateTimeConverter.DateTimeToSAPDate(currentStartDate.AddDays(-1)).ToString();
            var _end_plus1 = dateTimeConverter.DateTimeToSAPDate(currentEndDate.AddDays(1)).ToString();

            List<Dictionary<string, Object>> dataCurrent = getDataCurrent(_keyList.ToList(), _currentPeriodStart, _currentPeriodEnd, _currentPeriodSequence);
            List<Dictionary<string, Object>> allDataforUpdate = getDataAllforUpdate(_keyList.ToList(), _currentPeriodStart, _currentPeriodEnd, _currentPeriodSequence); //untuk update mantan

            // More than one row is required: the row being deleted plus at least one other that
            // could absorb its period.
            if (dataCurrent.Count() > 0 && allDataforUpdate != null && allDataforUpdate.Count() > 1)
            {
                can_delete = 1;


                // Dates are compared as strings, so the stored value must format exactly like the
                // converter's output to match. A previous neighbour takes priority over a next
                // one.
                var previousPeriod = allDataforUpdate.Where(a => Convert.ToString(a[_currentPeriodEnd]) == _sdt_min1).FirstOrDefault();
                if (previousPeriod != null)
                {
                    var itemStart = Convert.ToInt32(previousPeriod[_currentPeriodStart]);
                    var itemEnd = Convert.ToInt32(previousPeriod[_currentPeriodEnd]);

                    string newEndDate = dateTimeConverter.DateTimeToSAPDate(currentEndDate).ToString();
                    string newStartDate = itemStart.ToString();

                    // The previous row keeps its own start and takes the deleted row's end, so it
                    // now covers both spans.
                    UpdateDataTC(_keyList.ToList(), previousPeriod, _currentPeriodStart, _currentPeriodEnd, newStartDate, newEndDate, _allDateList.ToList());
                }
                else
                {
                    // The next neighbour is checked only when no previous row ends the day before.
                    var nextPeriod = allDataforUpdate.Where(a => Convert.ToString(a[_currentPeriodStart]) == _end_plus1).FirstOrDefault();
                    if (nextPeriod != null)
                    {
                        var itemStart = Convert.ToInt32(nextPeriod[_currentPeriodStart]);
                        var itemEnd = Convert.ToInt32(nextPeriod[_currentPeriodEnd]);

                        string newEndDate = itemEnd.ToString();
                        string newStartDate = dateTimeConverter.DateTimeToSAPDate(currentStartDate).ToString();

                        // The next row keeps its own end and takes the deleted row's start,
                        // extending it backwards over the deleted span.
                        UpdateDataTC(_keyList.ToList(), nextPeriod, _currentPeriodStart, _currentPeriodEnd, newStartDate, newEndDate, _allDateList.ToList());
                    }

                }
            }
            else
            {
                // No other row shares the key, so nothing is adjusted here.
                can_delete = 0;
            }

            // The list is always empty; callers learn the result from can_delete.
            return new List<DBParameter>();
        }
    }
}
