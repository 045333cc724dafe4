/*
 * Reconciles stored time-bounded rows with the period of an incoming record before it is saved.
 * The new start and end values are read from dataUpdated, and the stored rows that share the
 * record's key fields are loaded. Those rows are then deleted, cut short, split or shifted so they
 * no longer overlap the new period. After that, the nearest earlier row is made to end the day
 * before the new start, and the incoming end may be moved to meet the next later row. Structure
 * and StructurFields must already describe the entity, and every database change is issued during
 * the call through dbaccess, UpdateDataTC and AddDataTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ERP.Business.ICore.DataDictionary;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using System.Data;
using SoldeVex.Core.Utility;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    /// <summary>
    /// Provides operation for all the services in DataDictionary
    /// </summary>
    public partial class ServiceDataOperation : Authentication, IDisposable, IServiceDataOperation, IMessageDictionary
    {
        #region Managing Temporal Characteristic

        /// <summary>
        /// dataUpdated holds the incoming record's field/value pairs. Its period-end entry may be
        /// rewritten in place by the last step, so the caller sees the adjusted end. data supplies
        /// the key and non-key pairs used to find and rewrite stored rows.
        /// </summary>
        public List<DBParameter> HelperUpdateTC(List<V_DataCollection> data, ref List<V_DataCollection> dataUpdated, ref string queryString)
        {
            //Helper
            var periodFields = StructurFields.OrderBy(a => a.seq).Where(a => a.field_type == "P");

            // Only Key is kept, so these hold the column names of the start and end fields, used
            // to index stored rows. SingleOrDefault throws if dataUpdated contains the same field
            // more than once.
            var _currentPeriodStart = dataUpdated.SingleOrDefault(a => a.Key == Structure.period_start_date_field).Key;
            var _currentPeriodEnd = dataUpdated.SingleOrDefault(a => a.Key == Structure.period_end_date_field).Key;
            var periodSequenceField = Structure.period_sequence_field;

            string _currentPeriodSequence = "";
            // The sequence field is optional. When Structure defines none, an empty string is
            // passed to the loaders and filters below.
            if (periodSequenceField != "" && periodSequenceField != null) _currentPeriodSequence = dataUpdated.SingleOrDefault(a => a.Key == Structure.period_sequence_field).Key;
            var _currentPeriodStart_value = dataUpdated.SingleOrDefault(a => a.Key == Structure.period_start_date_field).Value;
            var _currentPeriodEnd_value = dataUpdated.SingleOrDefault(a => a.Key == Structure.period_end_date_field).Value;
            // These are shared fields of the partial class, so other members can see the new
            // period. The values must be convertible to int.
            newPeriodStart = Convert.ToInt32(_currentPeriodStart_value);
            newPeriodEnd = Convert.ToInt32(_currentPeriodEnd_value);

            // Each incoming pair is cross-joined with the key-flagged structure fields and kept
            // only on a name match. A pair whose Key is not in StructurFields falls into neither
            // this list nor the one below.
            var _allKeysAndData = data.SelectMany(d => StructurFields.Where(a => a.is_key == "Y"), (d, t) => new { d, t }).Where(a => a.d.Key == a.t.field_name).Select(a => a.d);
            var _allData = data.SelectMany(d => StructurFields.Where(a => a.is_key != "Y"), (d, t) => new { d, t }).Where(a => a.d.Key == a.t.field_name).Select(a => a.d);
            // Loads the stored rows identified by the incoming key values. They are then filtered
            // differently by each pass that follows.
            var allData = getDataAllforUpdate(_allKeysAndData.ToList(), _currentPeriodStart, _currentPeriodEnd, _currentPeriodSequence);

            var filteredDataToUpdate = allData.Where(d => IsDataInperiodChanged(d, _currentPeriodStart, _currentPeriodEnd, _currentPeriodSequence));


            //Check for overlapping {min max}
            int CurrentStartValue = Convert.ToInt32(_currentPeriodStart_value);
            int CurrentEndValue = Convert.ToInt32(_currentPeriodEnd_value);

            // Day shifts go through DateTime, so the converter, not integer arithmetic, produces
            // the neighbouring day.
            DateTime CurrentStartDateTime = dateTimeConverter.SAPDateToDateTime(Convert.ToInt32(_currentPeriodStart_value));
            DateTime CurrentEndDateTime = dateTimeConverter.SAPDateToDateTime(Convert.ToInt32(_currentPeriodEnd_value));
            // For a new period S..E: a row starting at S and ending by E is covered and deleted. A
            // row starting at S and ending after E keeps E+1 to its old end. A row starting before
            // S and ending by E is cut to end at S-1. A row starting before S and ending after E
            // is split around the new period.
            foreach (var _item in filteredDataToUpdate)
            {
                // Stored rows are indexed by field name and compared as ints, the same way as the
                // incoming values.
                var DataStartValue = Convert.ToInt32(_item[_currentPeriodStart]);
                var DataEndValue = Convert.ToInt32(_item[_currentPeriodEnd]);

                if (DataStartValue == CurrentStartValue)
                {
                    //Case 1:
                    if (DataEndValue <= CurrentEndValue)
                    {
                        // Only the stored row's values for key fields are kept, so the delete
                        // targets that row by its key columns.
                        var keytextdelete = _item.SelectMany(x => _allKeysAndData, (x, f) => new { x, f })
                            .Where(a => a.x.Key == a.f.Key)
                            .Select(a => new V_DataCollection
                            {
                                Key = a.x.Key,
                                Value = a.x.Value
                            }).ToList();

                      
                        DBParameter[] outParameters = new DBParameter[] { };
                        String outError = string.Empty;
                        string deleteQuery = string.Empty;
                        var deleteParameters = BuildDeleteQuery(keytextdelete, ref deleteQuery).ToArray();
                        // The delete executes immediately rather than being added to the returned
                        // list.
                        dbaccess.ExecuteNonQuery(deleteParameters, ref outParameters, true, deleteQuery, ref outError);
                    }
                    //Case 3:
                    if (DataEndValue > CurrentEndValue)
                    {
                        var DataEndValue_value = _item[_currentPeriodEnd].ToString();

                        // The existing row keeps its own end but now starts the day after the new
                        // end.
                        var CurrentEndDateTime_ = dateTimeConverter.DateTimeToSAPDate(CurrentEndDateTime.AddDays(1)).ToString();

                        //Let the existing period start one day after the current end.
                        UpdateDataTC(_allKeysAndData.ToList(), _item, _currentPeriodStart, _currentPeriodEnd, CurrentEndDateTime_, DataEndValue_value, _allData.ToList());

                    }
                }
                // Rows that start after S are not touched in this loop; the max pass below handles
                // them.
                if (DataStartValue < CurrentStartValue)
                {
                    //Case 2:
                    if (DataEndValue <= CurrentEndValue)
                    {
                        //Let the existing period end one day before the current start.
                        var CurrentStartDateTime_ = dateTimeConverter.DateTimeToSAPDate(CurrentStartDateTime.AddDays(-1)).ToString();
                        var _ItemDataStartValue = _item[_currentPeriodStart].ToString();
                        // For a stored row S-10..E, the row becomes S-10..S-1.
                        UpdateDataTC(_allKeysAndData.ToList(), _item, _currentPeriodStart, _currentPeriodEnd, _ItemDataStartValue, CurrentStartDateTime_, _allData.ToList());


                    }
                    //Case 4:
                    if (DataEndValue > CurrentEndValue)
                    {
                        var ItemDataEndValue = _item[_currentPeriodEnd].ToString();


                        // For a stored row S-10..E+10, this update makes it S-10..S-1.
                        var CurrentStartDateTime_ = dateTimeConverter.DateTimeToSAPDate(CurrentStartDateTime.AddDays(-1)).ToString();
                        var _ItemDataStartValue = _item[_currentPeriodStart].ToString();
                        //Udate earlier value with one day less.
                        UpdateDataTC(_allKeysAndData.ToList(), _item, _currentPeriodStart, _currentPeriodEnd, _ItemDataStartValue, CurrentStartDateTime_, _allData.ToList());

                        //Add new row with the remaining diference;
                        DateTime end = CurrentEndDateTime.AddDays(1);
                        var CurrentEndDateTime_ = dateTimeConverter.DateTimeToSAPDate(end).ToString();
                        // The remainder E+1..E+10 becomes a new row copied from the stored one.
                        // Unlike UpdateDataTC, AddDataTC is not given the non-key pairs.
                        AddDataTC(_allKeysAndData.ToList(), _item, _currentPeriodStart, _currentPeriodEnd, CurrentEndDateTime_, ItemDataEndValue);

                    }   
                }



            }
            //Check for overlapping {max}
            //Update next periods accoridingly

            var Max_filteredData = allData.Where(d => ismaxrange(d, _currentPeriodStart, _currentPeriodEnd, _currentPeriodSequence));
            // This second pass works on the rows chosen by ismaxrange and resolves overlap at the
            // new end.
            foreach (var _item in Max_filteredData)
            {
                var DataStartValue = Convert.ToInt32(_item[_currentPeriodStart]);
                var DataEndValue = Convert.ToInt32(_item[_currentPeriodEnd]);

                // A row beginning exactly on E and running past it is moved to start at E+1. This
                // is the same update as the later branch below.
                if (DataStartValue == CurrentEndValue && DataEndValue > CurrentEndValue)
                {
                    var CurrentEndDateTime_ = dateTimeConverter.DateTimeToSAPDate(CurrentEndDateTime.AddDays(1)).ToString();
                    var _ItemDataEndValue = _item[_currentPeriodEnd].ToString();
                    UpdateDataTC( _allKeysAndData.ToList(), _item, _currentPeriodStart, _currentPeriodEnd, CurrentEndDateTime_, _ItemDataEndValue, _allData.ToList());


                }
                else if (DataStartValue <= CurrentEndValue)
                {
                    //Case 2:
                    if (DataEndValue <= CurrentEndValue)
                    {
                        var keytextdelete = _item.SelectMany(x => _allKeysAndData, (x, f) => new { x, f })
                               .Where(a => a.x.Key == a.f.Key)
                               .Select(a => new V_DataCollection
                               {
                                   Key = a.x.Key,
                                   Value = a.x.Value
                               }).ToList();
                        DBParameter[] outParameters = new DBParameter[] { };
                        String outError = string.Empty;
                        string deleteQuery = string.Empty;
                        var deleteParameters = BuildDeleteQuery(keytextdelete, ref deleteQuery).ToArray();
                        dbaccess.ExecuteNonQuery(deleteParameters, ref outParameters, true, deleteQuery, ref outError);



                    }
                    //Case 4:
                    if (DataEndValue > CurrentEndValue)
                    {
                        //Let the existing period start one day after the current end.
                        var CurrentEndDateTime_ = dateTimeConverter.DateTimeToSAPDate(CurrentEndDateTime.AddDays(1)).ToString();
                        var _ItemDataEndValue = _item[_currentPeriodEnd].ToString();
                        UpdateDataTC(_allKeysAndData.ToList(), _item, _currentPeriodStart, _currentPeriodEnd, CurrentEndDateTime_, _ItemDataEndValue, _allData.ToList());

                    }
                }

            }

            //Check for min record
            var Min_filteredData = allData.Where(d => ismindate(d, _currentPeriodStart, _currentPeriodEnd, _currentPeriodSequence)).OrderByDescending(d => d[_currentPeriodStart]).FirstOrDefault();

            // The ismindate row with the latest start is the one taken. The descending sort
            // compares the raw field values. The Count check skips an empty row as well as no row.
            if (Min_filteredData != null && Min_filteredData.Count() > 0)
            {
                var StartValue = Convert.ToInt32(Min_filteredData[_currentPeriodStart]);
                var EndValue = Convert.ToInt32(Min_filteredData[_currentPeriodEnd]);

                var DataEndDateTime = dateTimeConverter.SAPDateToDateTime(EndValue);
                // If that row already ends at S-1, it is adjacent and left alone. Otherwise its
                // end is set to S-1, whether that shortens or lengthens it, so no gap or overlap
                // remains before the new period.
                if (DataEndDateTime.AddDays(1) == CurrentStartDateTime)
                {
                    //adjacent dates. No action needed.
                }
                else
                {
                    var _ItemDataStartValue = StartValue.ToString();
                    var CurrentStartDateTime_ = dateTimeConverter.DateTimeToSAPDate(CurrentStartDateTime.AddDays(-1)).ToString();
                    UpdateDataTC(_allKeysAndData.ToList(), Min_filteredData, _currentPeriodStart, _currentPeriodEnd, _ItemDataStartValue, CurrentStartDateTime_, _allData.ToList());
                }
            }
            //Check for max record
            var Max_alldata = allData.Where(d => ismixdate(d, _currentPeriodStart, _currentPeriodEnd, _currentPeriodSequence)).OrderBy(d => d[_currentPeriodStart]).FirstOrDefault();
            // The ismixdate row with the earliest start is the one taken, again sorted on raw
            // field values.
            if (Max_alldata != null && Max_alldata.Count() > 0)
            {
                var StartValue = Convert.ToInt32(Max_alldata[_currentPeriodStart]);
                var EndValue = Convert.ToInt32(Max_alldata[_currentPeriodEnd]);

                var DataStartDateTime = dateTimeConverter.SAPDateToDateTime(StartValue);
                // If that row starts at E+1, the periods already meet.
                if (DataStartDateTime.AddDays(-1) == CurrentEndDateTime)
                {
                    //adjacent dates. No action needed.
                }
                else
                {
                    // Here the incoming record is adjusted, not the stored row: its end becomes
                    // the day before that row's start.
                    var CurrentEndDateTime_ = dateTimeConverter.DateTimeToSAPDate(DataStartDateTime.AddDays(-1)).ToString();
                    var periodEndItems = dataUpdated.Where(x => x.Key == Structure.period_end_date_field);
                    var selectedC = periodEndItems.FirstOrDefault(x => x.Key == Structure.period_end_date_field);
                    if (selectedC != null)
                    {
                        // This assignment changes the object held in dataUpdated, which is why the
                        // caller sees the new end through its ref list.
                        selectedC.Value = CurrentEndDateTime_;
                    }
                }
            }

            var result = new List<DBParameter>();
            return result;
        }
        #endregion

    }
}
