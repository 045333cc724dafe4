/*
 * Loads report metadata from base_cust_report_catalog and report parameter names from
 * base_cust_report_parameter, returning them through ref arguments. Each public method has an
 * overload that passes an empty string as report_param_parent, so only parameters whose parent
 * equals "" are read. GetReportData reads the catalog row first and stops with result.success
 * false if none exists; it then appends the active parameter names and sets success. Exceptions
 * are logged and not rethrown.
 */
using SoldeVex.ERP.Data;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Data;

namespace SoldeVex.ERP.Business.Core
{
    public class ReportGeneral
    {
        private DbAccess database;
        /// <summary>
        /// One logger for the class, named after the declaring type found through reflection.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        public ReportGeneral()
        {
            database = new DbAccess();
        }

        /// <summary>
        /// Closes the DbAccess transaction when the object is finalized, then forces a full garbage
        /// collection.
        /// </summary>
        ~ReportGeneral()
        {
            database.CloseTransaction();
            GC.Collect();
        }

        /// <summary>
        /// Overload for top-level parameters, which passes an empty string as report_param_parent.
        /// </summary>
        public void GetReportParam(string report_id, ref List<string> param_var)
        {
            this.GetReportParam(report_id, "", ref param_var);
        }

        /// <summary>
        /// Appends to param_var without clearing it, so two calls with the same list add the names
        /// twice. Unlike GetReportData, this query does not filter on active.
        /// </summary>
        public void GetReportParam(string report_id, string report_param_parent, ref List<string> param_var)
        {
            string err = string.Empty;
            try
            {
                DBParameter[] dbParam = new[]
                    {
                        new DBParameter(){ParameterName = "@report_id", DbType = DbType.String, Value = report_id},
                        new DBParameter(){ParameterName = "@report_param_parent", DbType = DbType.String, Value = report_param_parent},
                    };


                DBParameter[] dbOut = new DBParameter[]
                        {
                        };

                string sqlDb = " SELECT report_param_name FROM base_cust_report_parameter  WITH(NOLOCK) WHERE report_id = @report_id AND report_param_parent = @report_param_parent ";

                List<Dictionary<string, object>> rows = database.ExecuteToDictionary(dbParam, ref dbOut, sqlDb, ref err);

                // A non-empty err skips the rows, and nothing reports that error to the caller.
                if (string.IsNullOrWhiteSpace(err))
                {
                    if (rows.Count() > 0)
                    {                      
                        foreach (Dictionary<string, object> item in rows)
                        {
                            param_var.Add(item["report_param_name"].ToString());
                        }
                    }
                }
            }
            catch (Exception E)
            {
                // Failures are only logged, so the caller cannot tell an error from a report with
                // no parameters: param_var is left as it was.
                err = E.Message;
                Log.Error(E.Message);
            }
        }

        /// <summary>
        /// Overload for top-level parameters, which passes an empty string as report_param_parent.
        /// </summary>
        public void GetReportData(string report_id, ref string report_title, ref string report_server_file, ref string report_param_program, ref List<string> param_var, ref SolreraResult result)
        {
            this.GetReportData(report_id, "", ref report_title, ref report_server_file, ref report_param_program, ref param_var, ref result);
        }

        /// <summary>
        /// result and result.message must be non-null, because the failure branches write
        /// result.message.text. Title, server file and parameter program come from the catalog row.
        /// </summary>
        public void GetReportData(string report_id, string report_param_parent, ref string report_title, ref string report_server_file, ref string report_param_program, ref List<string> param_var, ref SolreraResult result)
        {
            string err = string.Empty;
            try
            {
                DBParameter[] dbParam = new[]
                    {
                        new DBParameter(){ParameterName = "@report_id", DbType = DbType.String, Value = report_id},
                    };


                DBParameter[] dbOut = new DBParameter[]
                        {
                        };

                string sqlDb = " SELECT * FROM base_cust_report_catalog  WITH(NOLOCK) WHERE report_id = @report_id ";

                List<Dictionary<string, object>> rows = database.ExecuteToDictionary(dbParam, ref dbOut, sqlDb, ref err);

                // If err is set, the catalog step is skipped without marking a failure. Execution
                // then continues to the parameter query with the ref strings unchanged.
                if (string.IsNullOrWhiteSpace(err))
                {
                    if (rows.Count() > 0)
                    {
                        // When several rows share the report_id, only the first one is used.
                        report_title = rows.First()["report_title"].ToString();
                        report_server_file = rows.First()["report_server_file"].ToString();
                        report_param_program = rows.First()["report_param_program"].ToString();
                    }
                    else
                    {
                        result.success = false;
                        result.message.text = "Report ID: " + report_id + ", does not exist.";
                        return;
                    }
                }
            }
            catch (Exception E)
            {
                err = E.Message;
                Log.Error(E.Message);
                result.success = false;
                result.message.text = E.Message;
                return;
            }


            try
            {
                DBParameter[] dbParam = new[]
                    {
                        new DBParameter(){ParameterName = "@report_id", DbType = DbType.String, Value = report_id},
                        new DBParameter(){ParameterName = "@report_param_parent", DbType = DbType.String, Value = report_param_parent},
                        new DBParameter(){ParameterName = "@active", DbType = DbType.String, Value = "0"},
                    };


                DBParameter[] dbOut = new DBParameter[]
                        {
                        };

                // active <> '0' keeps every parameter whose flag is anything but "0". Rows with a
                // NULL active are excluded, because that comparison is unknown in SQL.
                string sqlDb = " SELECT * FROM base_cust_report_parameter  WITH(NOLOCK) WHERE report_id = @report_id AND report_param_parent = @report_param_parent AND active <> @active ";

                List<Dictionary<string, object>> rows = database.ExecuteToDictionary(dbParam, ref dbOut, sqlDb, ref err);
                
                if (string.IsNullOrWhiteSpace(err))
                {
                    if (rows.Count() > 0)
                    {
                        foreach (Dictionary<string, object> item in rows)
                        {
                            param_var.Add(item["report_param_name"].ToString());
                        }
                    }                   
                }

                // success is set to true even when err came back non-empty, as long as no
                // exception was thrown.
                result.success = true;
            }
            catch (Exception E)
            {
                // An exception here is only logged, and result.success keeps the value it had on
                // entry.
                err = E.Message;

                Log.Error(E.Message);
            }
        }
    }
}
