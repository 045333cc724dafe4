/*
 * Inserts, updates and deletes batches of table rows, using the table description in Structure and
 * StructurFields. Each method validates the whole batch first and writes nothing if validation
 * returns any message. Otherwise it handles rows one by one: it may adjust period-management
 * fields, builds the SQL and its parameters through BuildInsertQuery, BuildUpdateQuery or
 * BuildDeleteQuery, and runs it with dbaccess.ExecuteNonQuery. An exception on one row becomes a
 * localized error message tagged with the 1-based row number, and the loop moves on to the next
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVex.ERP.Business.ICore.DataDictionary;
using System.Data;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using SoldeVex.ERP.Data.Contract.Core;


namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public partial class ServiceDataOperation : Authentication, IDisposable, IServiceDataOperation, IMessageDictionary
    {
        #region Create

        /// <summary>
        /// Create Method
        /// </summary>
        /// <param name="data">this parameter is a list of records, each records (row of data) contains a list of fields (V_DataCollection: is key value pair (key =field name :value= field value))</param>
        /// <returns>result of the opration</returns>
        public SolreraResult Create(List<List<V_DataCollection>> data)
        {
            SolreraResult result = new SolreraResult();
            // Validation runs outside the try block and covers the whole batch; its messages are
            // copied into the result, and any message at all stops every insert.
            List<SolreraMessage> m = this.ValidateRecords(ActionType.Create, data);

            try
            {

                result.messages = new List<SolreraMessage>();
                result.messages.AddRange(m);

                // These strings are reused for each row's error message; mfuncName changes only
                // when a row reaches the insert step, so an earlier exception is reported under
                // the previous name.
                string mfuncName = "";
                string mtype = string.Empty;
                string mtext = string.Empty;
                string mmsgClass = "";
                if (m.Count == 0)
                {
                    // idx is the 1-based row number used in the function name and in error
                    // messages.
                    int idx = 0;

                    foreach (List<V_DataCollection> row in data)
                    {
                        // HelperN1 takes record by ref and may replace it, and the insert uses
                        // record, while the sequence handling below edits row.
                        List<V_DataCollection> record = row;
                        idx++;

                        try
                        {
                            if (this.Structure.period_constraint_type == "N1" || this.Structure.period_constraint_type == "N2")
                            {
                                string key = string.Empty;
                                // HelperN1 gets the constraint type so it can apply N1 or N2
                                // rules; key is not read afterwards.
                                HelperN1(ref record, ref key, this.Structure.period_constraint_type);


                                //add Sequence field by _period_management_help_parameters
                                if (this.Structure.period_sequence_field != null)
                                {

                                    var keSeq = row.Where(a => a.Key == Structure.period_sequence_field).SingleOrDefault();
                                    // If the row already has the sequence field, its value is
                                    // overwritten with 1; otherwise the field is added with value
                                    // 1, unless its configured name is blank.
                                    if (row.Where(x => x.Key == Structure.period_sequence_field).Select(x => x.Key).Count() > 0)
                                    {
                                        var index = row.FindIndex(a => a.Key == Structure.period_sequence_field);
                                        row[index].Value = 1;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrWhiteSpace(this.Structure.period_sequence_field))
                                        {
                                            row.Add(new V_DataCollection { Key = this.Structure.period_sequence_field, Value = 1 });
                                        }
                                    }

                                }
                            }
                            else if (this.Structure.period_constraint_type == "N3")
                            {
                                /*To generate sequence field value (of period management for navig 3)*/
                                int max_sequence = 0;
                                // For N3 the new sequence is the highest stored sequence among
                                // rows sharing the same key values, plus one.
                                DataType dttype = new DataType(StructurFields);
                                DBParameter[] ms_dbparam = new DBParameter[] { };
                                // Only structure fields with field_type "P" are considered, in seq
                                // order; only row values for these fields become query parameters.
                                var _allFields = StructurFields.OrderBy(a => a.seq).Where(a => a.field_type == "P");
                                var seqField = this.Structure.period_sequence_field;
                                // keyStart holds only the field name, which is later excluded from
                                // the filter; SingleOrDefault throws if the name occurs twice, and
                                // a missing field makes .Key throw, so the row fails in the
                                // per-row catch.
                                var keyStart = row.SingleOrDefault(a => a.Key == Structure.period_start_date_field).Key;
                                var keyEnd = row.SingleOrDefault(a => a.Key == Structure.period_end_date_field).Key;
                                var keSeq = row.SingleOrDefault(a => a.Key == Structure.period_sequence_field);

                                // The cross join followed by the name filter keeps each row entry
                                // whose key is a structure field marked is_key "Y".
                                var keyFilter = row.SelectMany(d => StructurFields.Where(a => a.is_key == "Y"), (d, t) => new { d = d, t = t })
                                                       .Where(a => a.d.Key == a.t.field_name)
                                                       .Select(a => a.d);

                                StringBuilder maxQuery = new StringBuilder();
                                // Builds one DBParameter per row entry named like a "P" field,
                                // taking the name and value from the entry.
                                var Params = (row.Where(r => _allFields.Select(s => s.field_name).Contains(r.Key)).SelectMany(d => _allFields, (d, f) => new { d = d, f = f })
                                                       .Where(a => a.d.Key == a.f.field_name)
                                                       .Select(a => new DBParameter(a.d.Key, a.d.Value))).ToArray();

                                // convert(int, ...) makes max compare numbers rather than text,
                                // and ISNULL returns 0 when no row matches; NOLOCK reads without
                                // waiting on locks.
                                maxQuery.Append("SELECT ISNULL(max(convert(int," + seqField + ")),0) as max_sequence FROM [" + TableName + "]  ");
                                maxQuery.Append( " WITH (NOLOCK) WHERE ");
                                // Every key field except the period start date forms the filter,
                                // so the count spans all periods of one key; with keys company and
                                // start_date the filter is company=@company.
                                var myDataKey = keyFilter.Where(x => x.Key != keyStart);
                                int kc = 0;
                                foreach (V_DataCollection k in myDataKey)
                                {

                                    // kc counts the conditions appended so far, so " AND " goes
                                    // between conditions and never after the last one.
                                    kc++;
                                    maxQuery.Append(k.Key + "=@" + k.Key);
                                    if (kc < myDataKey.Count())
                                    {
                                        maxQuery.Append(" AND ");
                                    }

                                }
                                // The @ names in the filter are bound from Params, which holds
                                // only "P" fields.
                                var res = dbaccess.ExecuteScalar(Params, ref ms_dbparam, true, maxQuery.ToString(), ref mtext);
                                max_sequence = Convert.ToInt32(res);
                                // Example: stored sequences 1, 2 and 3 give max 3 and newSeq 4;
                                // with no matching rows ISNULL gives 0 and newSeq is 1.
                                int newSeq = max_sequence + 1;

                                /*set new sequence value or add sequence field to record */
                                var keySeq = row.Where(x => x.Key == Structure.period_sequence_field).Select(x => x.Key);
                                // Same replace-or-add step as the N1/N2 branch, but with newSeq.
                                if (keySeq.Count() > 0)
                                {
                                    var index = row.FindIndex(a => a.Key == Structure.period_sequence_field);
                                    row[index].Value = newSeq;
                                }
                                else
                                {
                                    if (!string.IsNullOrWhiteSpace(this.Structure.period_sequence_field))
                                    {

                                        row.Add(new V_DataCollection { Key = this.Structure.period_sequence_field, Value = newSeq });
                                    }

                                }

                            }
                            // The name, such as Insert_Orders_2 for the second row, is passed as
                            // context to the error message.
                            mfuncName = "Insert_" + TableName + "_" + idx;
                            string strMessage = string.Empty;

                            string MySqString = string.Empty;

                            // BuildInsertQuery writes the SQL text into MySqString by ref and
                            // returns its parameters; strMessage from the execution is not
                            // inspected.
                            var dbparamIn = BuildInsertQuery(record, ref MySqString).ToArray();
                            DBParameter[] dbParamOut = new DBParameter[] { };
                            dbaccess.ExecuteNonQuery(dbparamIn, ref dbParamOut, true, MySqString, ref strMessage);

                        }
                        catch (Exception e)
                        {
                            // A failed row becomes an error message with type "E", class "S" and
                            // its row number, and the loop continues with the next row.
                            mtext = e.Message;
                            mtype = "E";
                            mmsgClass = "S";
                            result.messages.Add(new MessageDictionary(UserLogin, PackageName, mfuncName, Langguage, idx).GetMessage(ref mtype, ref mmsgClass, ref mtext));
                        }

                    }

                }


            }
            catch (Exception e)
            {

                m.Add(new SolreraMessage
                {
                    text = "error on Create:" + e.Message,
                    type = "E",
                    id = "ServiceDataOperation.Create"
                });
            }
            // The result holds both validation messages and per-row errors; an empty list means
            // every row ran without an exception.
            return result;





        }


        #endregion

        #region update
        /// <summary>
        /// Update Method
        /// </summary>
        /// <param name="recordOriginalKey">Object of found record in table by the original values for primary key</param>
        /// <param name="recordNewKeys">Object contains new value for primary keys</param>
        /// <param name="data">Object contains the data of the record that will be updated </param>
        /// <returns>result of the opration</returns>
        public SolreraResult Update(List<List<V_DataCollection>> recordOriginalKey, List<List<V_DataCollection>> recordNewKeys, List<List<V_DataCollection>> data)
        {
            SolreraResult result = new SolreraResult();
            try
            {
                result.messages = new List<SolreraMessage>();
                // Key changes and record data are validated separately; a message from either
                // check stops all updates, and both sets of messages are returned.
                List<SolreraMessage> m = this.ValidateKeyUpdates(recordOriginalKey, recordNewKeys);
                result.messages.AddRange(m);
                List<SolreraMessage> m2 = this.ValidateRecords(ActionType.Update, data);
                result.messages.AddRange(m2);

                string mfuncName = string.Empty;
                string mtype = string.Empty;
                string mtext = string.Empty;
                string mmsgClass = string.Empty;
                if (m.Count == 0 && m2.Count == 0)
                {
                    int idx = 0;

                    foreach (List<V_DataCollection> row in data)
                    {
                        idx++;
                        // Because idx starts at 1, this always equals idx - 1: row 1 uses entry 0
                        // and row 2 uses entry 1, pairing data rows with recordOriginalKey and
                        // recordNewKeys by position. If those lists are shorter, the index
                        // exception is caught for that row.
                        int i = idx > 1 ? idx - 1 : 0;
                        try
                        {
                            // ls starts as this row's new keys; for N1 and N2, HelperUpdateTC may
                            // replace it by ref based on the original keys, while other types use
                            // it unchanged.
                            List<V_DataCollection> ls = recordNewKeys[i];
                            if (this.Structure.period_constraint_type == "N1" || this.Structure.period_constraint_type == "N2")
                            {
                                string key = string.Empty;
                                HelperUpdateTC(recordOriginalKey[i], ref ls, ref key);
                            }


                            mfuncName = "Update_" + TableName + "_" + idx;
                            string strMessage = string.Empty;
                            string MySqString = string.Empty;
                            // BuildUpdateQuery receives the original keys, the new key values and
                            // the row data, and it returns the parameters while writing the SQL
                            // into MySqString.
                            var dbparamIn = BuildUpdateQuery(recordOriginalKey[i], ls, row, ref MySqString).ToArray();


                            DBParameter[] dbParamOut = new DBParameter[] { };

                            dbaccess.ExecuteNonQuery(dbparamIn, ref dbParamOut, true, MySqString, ref strMessage);

                        }
                        catch (Exception e)
                        {
                            // As in Create, a failure on one row is recorded with its row number
                            // and does not stop the remaining rows.
                            mtext = e.Message;
                            mtype = "E";
                            mmsgClass = "S";
                            result.messages.Add(new MessageDictionary(UserLogin, PackageName, mfuncName, Langguage, idx).GetMessage(ref mtype, ref mmsgClass, ref mtext));
                        }

                    }

                }
            }
            catch (Exception e)
            {
                // An unexpected failure outside the row loop is stored in the single
                // result.message, not in result.messages.
                result.message = new SolreraMessage { text = e.Message };

            }
            return result;

        }


        #endregion

        #region Delete

        /// <summary>
        /// Delete Method
        /// </summary>
        /// <param name="data">Object contains the  fields of a row that should be deleted</param>
        /// <returns>result of the opration</returns>
        public SolreraResult Delete(List<List<V_DataCollection>> data)
        {
            SolreraResult result = new SolreraResult();
            try
            {
                // Delete validation works like Create's: any message stops every deletion and is
                // returned in the result.
                List<SolreraMessage> m = this.ValidateRecords(ActionType.Delete, data);
                result.messages = new List<SolreraMessage>();
                result.messages.AddRange(m);
                string mfuncName = string.Empty;
                string mtype = string.Empty;
                string mtext = string.Empty;
                string mmsgClass = string.Empty;
                if (m.Count == 0)
                {
                    int idx = 0;
                    // A row is deleted only while this flag equals 1.
                    int delete = 1;
                    foreach (List<V_DataCollection> row in data)
                    {
                        idx++;
                        try
                        {
                            // For N1, HelperDeleteTC decides the flag by ref; it is not reset
                            // before the call, so the previous row's value stays unless the helper
                            // assigns one. N2 and N3 always delete, and for any other type the
                            // flag keeps its initial 1.
                            if (this.Structure.period_constraint_type == "N1")
                            {
                                HelperDeleteTC(row, ref delete);
                            }
                            else if (this.Structure.period_constraint_type == "N2" || this.Structure.period_constraint_type == "N3")
                            {
                                delete = 1;
                            }
                            
                            // A row skipped here produces no message.
                            if (delete == 1)
                            {
                            mfuncName = "Delete_" + TableName + "_" + idx;
                            string strMessage = string.Empty;
                            string MySqString = string.Empty;
                            // The delete statement and its parameters are built from this row's
                            // fields.
                            var dbparamIn = BuildDeleteQuery(row, ref MySqString).ToArray();

                            DBParameter[] dbParamOut = new DBParameter[] { };
                            dbaccess.ExecuteNonQuery(dbparamIn, ref dbParamOut, true, MySqString, ref strMessage);
                            }

                        }
                        catch (Exception e)
                        {
                            // As in Create and Update, the error is recorded for this row and the
                            // loop continues with the next one.
                            mtext = e.Message;
                            mtype = "E";
                            mmsgClass = "S";
                            result.messages.Add(new MessageDictionary(UserLogin, PackageName, mfuncName, Langguage, idx).GetMessage(ref mtype, ref mmsgClass, ref mtext));
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // An unexpected failure is stored in result.message, as in Update.
                result.message = new SolreraMessage { text = e.Message };
            }
            return result;

        }
        #endregion

    }
}
