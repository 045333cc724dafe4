#region *) Information

// Summary  : Data Dictionary Service class.

#endregion *) Information

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    using System;
    using System.Collections.Generic;

    using SoldeVex.ERP.Business.ICore.DataDictionary;
    using SoldeVex.ERP.Data.Access;
    using SoldeVex.ERP.Data.Contract.Core;
    using SoldeVex.ERP.Data.Contract.Core.DataDictionary;

    using log4net;
    using System.Linq;

    using System.Data;
    using System.Dynamic;
    using SoldeVex.Core.Utility;

    public partial class ServiceDataOperation : Authentication, IDisposable, IServiceDataOperation, IMessageDictionary
	{
        #region helper N1
        /// <summary>
        /// Reconciles a new dated record, given as key/value pairs in data, with the rows already
        /// stored for the same key so that their validity periods do not overlap. It reads the
        /// input's start and end dates and fetches the stored rows through getDataAllInTable. It
        /// then walks the rows that getSequence tags with the start-date field and then those
        /// tagged with the end-date field, deleting rows the input fully covers and trimming or
        /// splitting the rest through UpdateDataTC and AddDataTC. When tc is "N1" it also closes
        /// gaps to the nearest earlier and later rows, the later one by moving the end date inside
        /// data itself. It returns a new, empty parameter list.
        /// </summary>
        public List<DBParameter> HelperN1(ref List<V_DataCollection> data, ref string queryString, string tc)
        {
            var keys = StructurFields.OrderBy(a => a.seq).Where(a => a.field_type == "P");
            // Only the field name is taken here. SingleOrDefault throws when data holds the start
            // field twice, and .Key fails with a null reference when the field is absent, so both
            // period fields must appear exactly once.
            var currentPeriodStart = data.SingleOrDefault(a => a.Key == Structure.period_start_date_field).Key;
            var currentPeriodEnd = data.SingleOrDefault(a => a.Key == Structure.period_end_date_field).Key;

            string min_period_sequence_field = "";
            string min_period_sequence_value = "";

            // The sequence field is optional; without it both strings stay empty and
            // getDataAllInTable receives an empty field name.
            if (Structure.period_sequence_field != null)
            {
                min_period_sequence_field = data.FirstOrDefault(a => a.Key == Structure.period_sequence_field).Key;

                // FirstOrDefault tolerates duplicates here, but a missing entry or a null Value
                // still throws.
                min_period_sequence_value = data.FirstOrDefault(a => a.Key == Structure.period_sequence_field).Value.ToString();
            }

            var currentPeriodStart_value = data.SingleOrDefault(a => a.Key == Structure.period_start_date_field).Value;
            var currentPeriodEnd_value = data.SingleOrDefault(a => a.Key == Structure.period_end_date_field).Value;
            // The parsed dates are stored on the instance in newPeriodStart and newPeriodEnd;
            // Convert.ToInt32 turns a null value into 0 and throws on non-numeric text.
            newPeriodStart = Convert.ToInt32(currentPeriodStart_value);
            newPeriodEnd = Convert.ToInt32(currentPeriodEnd_value);

            // Cross-joins every input entry with every structure field flagged is_key "Y" and
            // keeps the entries whose Key matches a field name, so it yields the input's key
            // columns. The query is lazy and runs again at each ToList below.
            var allKeysAndData = data.SelectMany(d => StructurFields.Where(a => a.is_key == "Y"), (d, t) => new { d, t }).Where(a => a.d.Key == a.t.field_name).Select(a => a.d);

            // Same join over the fields not flagged "Y", giving the input's non-key columns that
            // UpdateDataTC receives.
            var allExceptKeysAndData = data.SelectMany(d => StructurFields.Where(a => a.is_key != "Y"), (d, t) => new { d, t }).Where(a => a.d.Key == a.t.field_name).Select(a => a.d);
            
            var allDataInTable = getDataAllInTable(allKeysAndData.ToList(), currentPeriodStart, currentPeriodEnd , min_period_sequence_field);

            // Rows for which getSequence returns the start-date field name; each is compared with
            // the input's start.
            var dataCompareStart = allDataInTable.Where(a => getSequence(a, currentPeriodStart, currentPeriodEnd) == currentPeriodStart);

            #region start

            int start = Convert.ToInt32(currentPeriodStart_value);
            int end = Convert.ToInt32(currentPeriodEnd_value);
            // Dates are integers such as 20140101, and the DateTime copies allow day arithmetic
            // across month and year ends, e.g. 20140131 plus one day gives 20140201.
            DateTime tmp_start = dateTimeConverter.SAPDateToDateTime(Convert.ToInt32(currentPeriodStart_value));
            DateTime tmp_end = dateTimeConverter.SAPDateToDateTime(Convert.ToInt32(currentPeriodEnd_value));

            foreach (var item in dataCompareStart)
            {

                int item_start = Convert.ToInt32(item[currentPeriodStart]);
                int item_end = Convert.ToInt32(item[currentPeriodEnd]);

                // jeśli daty początkowe są sobie równe w tabeli i w wprowadzeniu to sprawdzamy czy wprowadzona data końcowa jest mniejsza/większa/równa 
                // jeżeli data końcowa wprowadzenia jest większa od wprowadzonej daty końcowej z tabeli to usuwamy wszystko z tabeli
                if (item_start == start)
                {
                    if (item_end <= end) // nie można zrobić update, może stać się że wprowadzimy datę 20140101-20141006, w tabeli jest 20140101-20140101 i 20140201. nastąpiłby blad unikalności
                    {
                        // Collects the stored row's own values for every input key column, so the
                        // delete below targets that row rather than the input.
                        var inTheMiddle = item.SelectMany(x => allKeysAndData.Where(a => a.Key == x.Key), (x, f) => new { x, f }).
                            Where(a => a.x.Key == a.f.Key).
                            Select(a => new V_DataCollection { Key = a.x.Key, Value = a.x.Value }).ToList();

                        DBParameter[] outParameters = new DBParameter[] { };
                        string error = string.Empty;

                        string deleteQuery = string.Empty;
                        // BuildDeleteQuery fills deleteQuery by reference and returns its
                        // parameters. Here the row lies wholly inside the input, e.g. stored
                        // 20140101-20140115 against input 20140101-20140131, so it is removed.
                        DBParameter[] deleteParameters = BuildDeleteQuery(inTheMiddle , ref deleteQuery).ToArray(); 

                        dbaccess.ExecuteNonQuery(deleteParameters, ref outParameters, true, deleteQuery, ref error);
                    }
                    else if(item_end > end) // jeżeli wprowadzona data jest od 20140101-20140201 natomiast w tabelce jest 20140101-20140101
                    {
                        string non_existing_item_end = item[currentPeriodEnd].ToString();
                        string tcItem_start_plus_1 = dateTimeConverter.DateTimeToSAPDate(tmp_end.AddDays(1)).ToString(); // 20140201+1
                        string tcItem_end = non_existing_item_end; // 20140201-i

                        // Row and input start together but the row ends later, so the row keeps
                        // its end and now starts the day after the input's end, e.g. stored
                        // 20140101-20140630 with input 20140101-20140131 becomes
                        // 20140201-20140630.
                        this.UpdateDataTC(allKeysAndData.ToList(), item, currentPeriodStart, currentPeriodEnd, tcItem_start_plus_1, tcItem_end, allExceptKeysAndData.ToList());
                    }
                }
                // jeśli data początkowa wprowadzenia jest mniejsza od wprowadzonej daty początkowej z tabeli to sprawdzamy wprowadzoną datę końcową                // jeżeli data końcowa wprowadzenia jest mniejsza/równa to aktualizujemy 
                // jeżeli data końcowa wprowadzenia jest większa od wprowadzonej daty końcowej z tabeli to tworzymy nową, dodatkową sekwencję
                else if (item_start < start)
                {
                    if (item_end <= end)
                    {
                        string tcItem_start_minus_1 = dateTimeConverter.DateTimeToSAPDate(tmp_start.AddDays(-1)).ToString(); // 20140101-1
                        string tcItem_end_equals_inserted_item_start = item[currentPeriodStart].ToString(); // 20140101-i           
                        // Row starts before the input and ends inside it, so it keeps its start
                        // and is cut to end the day before the input starts, e.g. stored
                        // 20131201-20140115 with input 20140101-20140131 becomes
                        // 20131201-20131231.
                        this.UpdateDataTC(allKeysAndData.ToList(), item, currentPeriodStart, currentPeriodEnd, tcItem_end_equals_inserted_item_start, tcItem_start_minus_1, allExceptKeysAndData.ToList());
                    }
                    else if (item_end > end)
                    {
                        // The row's end is read before UpdateDataTC runs, so the added piece takes
                        // the end as fetched.
                        string non_existing_item_end = item[currentPeriodEnd].ToString();
                        string tcItem_start_minus_1 = dateTimeConverter.DateTimeToSAPDate(tmp_start.AddDays(-1)).ToString(); // 20140101-1
                        string tcItem_end_equals_inserted_item_start = item[currentPeriodStart].ToString(); // 20140101-i

                        // The row spans the whole input, so it is split: this call trims it to end
                        // the day before the input starts, and AddDataTC below inserts the
                        // remainder.
                        this.UpdateDataTC(allKeysAndData.ToList(), item, currentPeriodStart, currentPeriodEnd, tcItem_end_equals_inserted_item_start, tcItem_start_minus_1, allExceptKeysAndData.ToList());
                                               
                        DateTime newEndDate = tmp_end.AddDays(1);
                        string tcItem_start_plus_1 = dateTimeConverter.DateTimeToSAPDate(newEndDate).ToString(); // 20140201+1
                        string tcItem_end = non_existing_item_end; // 20140201-i                       

                        // Completes the split, e.g. stored 20130101-20141231 with input
                        // 20140101-20140131 leaves 20130101-20131231 and a new row
                        // 20140201-20141231.
                        this.AddDataTC(allKeysAndData.ToList(), item, currentPeriodStart, currentPeriodEnd, tcItem_start_plus_1, tcItem_end);
                    }                   
                }
            }

            #endregion

            #region end

            // Second pass, over rows that getSequence tags with the end-date field name, compared
            // with the input's end; rows starting after that end are left alone.
            var dataCompareEnd = allDataInTable.Where(a => getSequence(a, currentPeriodStart, currentPeriodEnd) == currentPeriodEnd);

            foreach (var item in dataCompareEnd)
            {

                int item_start = Convert.ToInt32(item[currentPeriodStart]);
                int item_end = Convert.ToInt32(item[currentPeriodEnd]);

                // jeżeli data końcowa wprowadzona  i w tabeli są sobie równe, to update
                if (item_start == end && item_end > end)
                {
                    // Row starts exactly on the input's end day and runs past it, so its start
                    // moves one day later, e.g. stored 20140131-20140331 with input ending
                    // 20140131 becomes 20140201-20140331.
                    string tcItem_end_plus_1 = dateTimeConverter.DateTimeToSAPDate(tmp_end.AddDays(1)).ToString(); // 20140201+1
                    string tcItem_end_equals_inserted_item_end = item[currentPeriodEnd].ToString(); // 20140201-i
                    this.UpdateDataTC(allKeysAndData.ToList(), item, currentPeriodStart, currentPeriodEnd, tcItem_end_plus_1, tcItem_end_equals_inserted_item_end, allExceptKeysAndData.ToList());
                   
                }

                // jeżeli data końcowa z wprowadzenia wykracza poza datę końcową w tabeli

                else if (item_start <= end)
                {
                    // jeżeli wprowadzona data końcowa jest mniejsza od tej w tabeli
                    if (item_end <= end)  // update + delete 
                    {


                        // Row starts on or before the input's end and ends no later, so it is
                        // deleted by its own key values, as in the first pass.
                        var inTheMiddle = item.SelectMany(x => allKeysAndData.Where(a => a.Key == x.Key), (x, f) => new { x, f }).
                        Where(a => a.x.Key == a.f.Key).
                        Select(a => new V_DataCollection { Key = a.x.Key, Value = a.x.Value }).ToList();


                        DBParameter[] outParameters = new DBParameter[] { };
                        string error = string.Empty;

                        string deleteQuery = string.Empty;
                        DBParameter[] deleteParameters = BuildDeleteQuery(inTheMiddle, ref deleteQuery).ToArray(); 

                        dbaccess.ExecuteNonQuery(deleteParameters, ref outParameters, true, deleteQuery, ref error);
                    }
                    else if (item_end > end) // jeżeli wprowadzona data końcowa jest większa od tej z tabeli 
                    {
                        // The case of a row starting on the end day was taken above, so this row
                        // starts before the input's end and runs past it; it keeps its end and now
                        // begins the day after the input's end.
                        string tcInserted_end_plus_1 = dateTimeConverter.DateTimeToSAPDate(tmp_end.AddDays(1)).ToString(); // 20140201+1
                        string tcItem_end_equals_inserted_end = item[currentPeriodEnd].ToString(); // 20140201-i
                        this.UpdateDataTC(allKeysAndData.ToList(), item, currentPeriodStart, currentPeriodEnd, tcInserted_end_plus_1, tcItem_end_equals_inserted_end, allExceptKeysAndData.ToList());                        
                    }
                }
            }
            #endregion


            // Only the N1 case joins the input to its neighbours so that no gap is left on either
            // side.
            if (tc == "N1")
            {
                // szukamy, czy wcześniej nie zakończyliśmy poprzedniej sekwencji
                var dataCompareLower = allDataInTable.Where(a => Convert.ToInt32(a[Structure.period_end_date_field]) < Convert.ToInt32(currentPeriodStart_value)).OrderByDescending(a => a[Structure.period_end_date_field]).FirstOrDefault();

                // Count() > 0 also skips a row with no columns.
                if (dataCompareLower != null && dataCompareLower.Count() > 0)
                {
                    var item_start = Convert.ToInt32(dataCompareLower[currentPeriodStart]);
                    var item_end = Convert.ToInt32(dataCompareLower[currentPeriodEnd]);

                    var tmp_item_end = dateTimeConverter.SAPDateToDateTime(item_end);

                    // Contiguous when the earlier row ends the day before the input starts; then
                    // nothing is changed.
                    if (tmp_item_end.AddDays(1) == tmp_start) // jest ciągłość, nie trzeba update
                    {
                    }
                    else // niema ciągłości, należy zaktualizować
                    {

                        var item_start_updated = item_start.ToString();
                        var tcItem_start_minus_1 = dateTimeConverter.DateTimeToSAPDate(tmp_start.AddDays(-1)).ToString(); // 20140101-1
                        // Gap before the input: the earlier row keeps its start and is stretched
                        // to the day before the input starts, e.g. a row ending 20131215 with
                        // input from 20140101 now ends 20131231.
                        this.UpdateDataTC(allKeysAndData.ToList(), dataCompareLower,currentPeriodStart, currentPeriodEnd, item_start_updated, tcItem_start_minus_1 , allExceptKeysAndData.ToList());
                    }
                }

                // szukaniem, czy będzie ciągłość z kolejną datą
                var dataCompareHigher = allDataInTable.Where(a => Convert.ToInt32(a[currentPeriodStart]) > Convert.ToInt32(currentPeriodEnd_value)).OrderBy(a => a[currentPeriodStart]).FirstOrDefault(); // 30190101-20251231
                // Earliest stored row starting after the input's end, if any.
                if (dataCompareHigher != null && dataCompareHigher.Count() > 0)
                {
                    int item_start = Convert.ToInt32(dataCompareHigher[currentPeriodStart]);
                    int item_end = Convert.ToInt32(dataCompareHigher[currentPeriodEnd]);

                    DateTime tmp_item_start = dateTimeConverter.SAPDateToDateTime(item_start);

                    // Contiguous when that row starts the day after the input ends.
                    if (tmp_item_start.AddDays(-1) == tmp_end) // jest ciągłość, nie trzeba update 
                    { 
                        
                    }
                    else // jest przerwa w czasie, należy przeciągnąć datę końcową
                    {
                        string item_start_minus_1 =  dateTimeConverter.DateTimeToSAPDate(tmp_item_start.AddDays(-1)).ToString(); // 20140101-1
                        // Instead of changing the stored row, the input's own end entry in data is
                        // rewritten as a string, e.g. input ending 20140131 with the next row from
                        // 20140301 now ends 20140228. newPeriodEnd keeps the value parsed earlier.
                        var periodEndData = data.FirstOrDefault(x => x.Key == Structure.period_end_date_field);
                        if(periodEndData != null)
                        {
                            periodEndData.Value = item_start_minus_1 ; // przepisujemy wprowadzoną datę
                        }
                    }
                }

            }

            // The effects of this method are the database calls above and the change to data; the
            // list itself is returned empty.
            List<DBParameter> parameterLst = new List<DBParameter>();
            return parameterLst;
        }
        #endregion
    }
}
