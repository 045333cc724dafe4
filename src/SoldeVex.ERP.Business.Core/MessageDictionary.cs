/*
 * Looks up a message text by package and message code and keeps the core_message table in step
 * with the values the caller supplies. The key values, user and sequence are fixed in the
 * constructor and shared by the three methods. GetMessage first runs UpdateMessage to overwrite an
 * existing active row with the caller's type and text, then reads the row back; when no active row
 * exists it calls SetMessage to insert one, so a message missing from the table is created on its
 * first request. Read results come back both as a SolreraMessage and through the ref parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core;
using System.Data;


namespace SoldeVex.ERP.Business.Core
{
    /// <summary>
    /// One object serves one package and message code; use a new object for another key.
    /// </summary>
    public class MessageDictionary
    {
        DbAccess dbaccess;
        string PackageName;
        string MessageID;
        string Langguage;
        /// <summary>
        /// Written to both create_by and change_by on every update or insert.
        /// </summary>
        string UserLogin;
        /// <summary>
        /// Copied into the returned message's sequence and takes no part in any query.
        /// </summary>
        int Sequence;

        public MessageDictionary(string userLogin, string packageName, string messagecode, string language,int sequence)
        {
            dbaccess = new DbAccess();
            PackageName = packageName;
            MessageID = messagecode;
            Langguage = language;
            Sequence = sequence;
            UserLogin = userLogin;
        }

        ~MessageDictionary()
        {
        }

        /// <summary>
        /// The ref parameters work both ways: they supply the type and text to write, and after a
        /// successful read they are replaced with the stored default_type, system_type and
        /// description.
        /// </summary>
        public SolreraMessage GetMessage(ref string defaultType, ref string systemtype, ref string Message)
        {
            SolreraMessage message = new SolreraMessage();
            try
            {
                string sqlerror = string.Empty;
                // Fixed to active; it is inlined as a literal, while package and code are passed
                // as parameters.
                string status = "A";

                StringBuilder sbQuery = new StringBuilder("SELECT package_name, message_code,  description,default_type,system_type FROM    ");
                // NOLOCK is a SQL Server table hint that reads without taking shared locks, so the
                // query does not wait on writers and may see uncommitted changes.
                sbQuery.Append(" core_message  WITH(NOLOCK)  ");
                sbQuery.Append(" WHERE package_name=@package_name AND message_code=@message_code AND status='" + status + "'	 ");


                DBParameter[] dbparam = new DBParameter[] { 
                    new DBParameter { ParameterName = "@package_name", DbType = DbType.String, Value = PackageName },
                    new DBParameter { ParameterName = "@message_code", DbType = DbType.String, Value = MessageID } 
                };

                DBParameter[] outParameters = { };

                //UPDATE DATA IN MESSAGE
                UpdateMessage(defaultType, systemtype, Message);
                
       
                // The update has already run before this read, so when the row exists with both
                // build values 0 the values read back are the ones just written. Example: called
                // with defaultType "E", systemtype "S" and Message "Not found", an existing row is
                // set to those values and read back, so the ref parameters keep them.
                IEnumerable<Dictionary<string, object>> resultDictionary =
                    dbaccess.ExecuteToDictionary(dbparam, ref outParameters, sbQuery.ToString(), ref sqlerror);

                // No row means the message is new: the insert branch creates it with the caller's
                // values, the ref parameters stay as passed, and the returned message keeps its
                // default fields.
                if (resultDictionary != null && resultDictionary.Count() > 0)
                {
                    // Only the first row is used when several rows match.
                    message.id = resultDictionary.ToArray()[0]["message_code"].ToString();
                    message.package = resultDictionary.ToArray()[0]["package_name"].ToString();
                    message.text = resultDictionary.ToArray()[0]["description"].ToString();
                    message.type = resultDictionary.ToArray()[0]["default_type"].ToString();
                    // Sequence comes from the constructor, not from the database.
                    message.sequence = Sequence;

                    defaultType = resultDictionary.ToArray()[0]["default_type"].ToString();
                    systemtype = resultDictionary.ToArray()[0]["system_type"].ToString();
                    Message = resultDictionary.ToArray()[0]["description"].ToString();
                }
                else
                {
                    //INSERT DATA INTO MESSAGE
                    SetMessage(defaultType, systemtype, Message);
                }
            }
            catch (Exception ex)
            {
                // Errors from the lookup or from reading the columns end here: id gets a fixed
                // connection text and text gets the exception message, so callers receive a
                // message object instead of an exception.
                message.id = ("Can't Connect to Database");
                message.text = (ex.Message);
            }
            return message;
        }

        /// <summary>
        /// Overwrites the active row with build_system and build_custom both 0 for this package and
        /// code; when no such row exists the statement changes nothing and raises no error.
        /// </summary>
        protected SolreraMessage UpdateMessage(string defaultType, string systemtype, string message)
        {

            SolreraMessage result = new SolreraMessage();
            string status = "A";

            int build_system = 0;
            int build_custom = 0;
            string sqlerror = string.Empty;

            try
            {

                StringBuilder sbQuery = new StringBuilder("UPDATE  [core_message] SET ");

                sbQuery.Append("[is_transported]=@is_transported");
                sbQuery.Append(",[system_type]=@system_type");
                sbQuery.Append(",[default_type]=@default_type");
                sbQuery.Append(",[possible_type]=@possible_type");
                sbQuery.Append(",[description]=@description");
                sbQuery.Append(",[create_by]=@create_by");
                // create_by and create_at are overwritten too, so after an update they hold the
                // last writer and time, like change_by and change_at.
                sbQuery.Append(",[create_at]=@create_at");
                sbQuery.Append(",[change_by]=@change_by");
                sbQuery.Append(",[change_at]=@change_at");
                sbQuery.Append(" WHERE ");
                sbQuery.Append("[package_name]=@package_name ");
                sbQuery.Append("AND [message_code]=@message_code ");
                sbQuery.Append("AND [status]=@status ");
                sbQuery.Append("AND [build_system]=@build_system ");
                sbQuery.Append("AND [build_custom]=@build_custom ");



                // possible_type receives the same value as default_type, and is_transported is
                // always written as Y.
                DBParameter[] dbparam = new DBParameter[] { 
                    new DBParameter { ParameterName = "@package_name", DbType = DbType.String , Value = PackageName},
                    new DBParameter { ParameterName = "@message_code", DbType = DbType.String, Value = MessageID },
                    new DBParameter { ParameterName = "@status", DbType = DbType.String, Value = status },
                    new DBParameter { ParameterName = "@build_system", DbType = DbType.String, Value = build_system },
                    new DBParameter { ParameterName = "@build_custom", DbType = DbType.String, Value = build_custom },
                    new DBParameter { ParameterName = "@is_transported", DbType = DbType.String, Value = "Y" },
                    new DBParameter { ParameterName = "@system_type", DbType = DbType.String, Value = systemtype },
                    new DBParameter { ParameterName = "@default_type", DbType = DbType.String, Value = defaultType },
                    new DBParameter { ParameterName = "@possible_type", DbType = DbType.String, Value = defaultType },
                    new DBParameter { ParameterName = "@description", DbType = DbType.String, Value = message },
                    new DBParameter { ParameterName = "@create_by", DbType = DbType.String, Value = UserLogin },
                    new DBParameter { ParameterName = "@create_at", DbType = DbType.String, Value = DateTime.Now },
                    new DBParameter { ParameterName = "@change_by", DbType = DbType.String, Value = UserLogin },
                    new DBParameter { ParameterName = "@change_at", DbType = DbType.DateTime, Value = DateTime.Now }};

                DBParameter[] outParameters = { };
                

                // The affected row count is not checked, and any failure is caught below.
                dbaccess.ExecuteNonQuery(dbparam, ref outParameters, false, sbQuery.ToString(), ref sqlerror);
            }
            catch (Exception exception)
            {
                // Exceptions do not propagate; a failure shows only through text on the returned
                // object.
                result.text= exception.Message;
            }
            return result;
        }

        /// <summary>
        /// Inserts a new active row for this package and code with both build values 0, using the
        /// same values UpdateMessage writes; a duplicate key or other database error is caught and
        /// reported through text on the returned message.
        /// </summary>
        protected SolreraMessage SetMessage(string defaultType, string systemtype, string message)
        {
            string status = "A";

            int build_system = 0;
            int build_custom = 0;
            string sqlerror = string.Empty;

            SolreraMessage result = new SolreraMessage();
            try
            {


                // The column list and the VALUES list must stay in the same order, since values
                // are matched to columns by position.
                StringBuilder sbQuery = new StringBuilder("INSERT INTO [core_message]");
                sbQuery.Append("([package_name] ");
                sbQuery.Append(",[message_code]");
                sbQuery.Append(",[status]");
                sbQuery.Append(",[build_system]");
                sbQuery.Append(",[build_custom]");
                sbQuery.Append(",[is_transported]");
                sbQuery.Append(",[system_type]");
                sbQuery.Append(",[default_type]");
                sbQuery.Append(",[possible_type]");
                sbQuery.Append(",[description]");
                sbQuery.Append(",[create_by]");
                sbQuery.Append(",[create_at]");
                sbQuery.Append(",[change_by]");
                sbQuery.Append(",[change_at])");
                sbQuery.Append(" VALUES");
                sbQuery.Append(" (@package_name");
                sbQuery.Append(" ,@message_code");
                sbQuery.Append(" ,@status");
                sbQuery.Append(" ,@build_system");
                sbQuery.Append(" ,@build_custom");
                sbQuery.Append(" ,@is_transported");
                sbQuery.Append(" ,@system_type");
                sbQuery.Append(" ,@default_type");
                sbQuery.Append(" ,@possible_type");
                sbQuery.Append(" ,@description");
                sbQuery.Append(" ,@create_by");
                sbQuery.Append(" ,@create_at");
                sbQuery.Append(" ,@change_by");
                sbQuery.Append(" ,@change_at)");

                // create_at and change_at each read DateTime.Now as their parameter is built, so
                // the two can differ slightly.
                DBParameter[] dbparam = new DBParameter[] { 
                    new DBParameter { ParameterName = "@package_name", DbType = DbType.String , Value = PackageName},
                    new DBParameter { ParameterName = "@message_code", DbType = DbType.String, Value = MessageID },
                    new DBParameter { ParameterName = "@status", DbType = DbType.String, Value = status },
                    new DBParameter { ParameterName = "@build_system", DbType = DbType.String, Value = build_system },
                    new DBParameter { ParameterName = "@build_custom", DbType = DbType.String, Value = build_custom },
                    new DBParameter { ParameterName = "@is_transported", DbType = DbType.String, Value = "Y" },
                    new DBParameter { ParameterName = "@system_type", DbType = DbType.String, Value = systemtype },
                    new DBParameter { ParameterName = "@default_type", DbType = DbType.String, Value = defaultType },
                    new DBParameter { ParameterName = "@possible_type", DbType = DbType.String, Value = defaultType },
                    new DBParameter { ParameterName = "@description", DbType = DbType.String, Value = message },
                    new DBParameter { ParameterName = "@create_by", DbType = DbType.String, Value = UserLogin },
                    new DBParameter { ParameterName = "@create_at", DbType = DbType.String, Value = DateTime.Now },
                    new DBParameter { ParameterName = "@change_by", DbType = DbType.String, Value = UserLogin },
                    new DBParameter { ParameterName = "@change_at", DbType = DbType.DateTime, Value = DateTime.Now }};

                DBParameter[] outParameters = { };

                dbaccess.ExecuteNonQuery(dbparam, ref outParameters, false, sbQuery.ToString(), ref sqlerror);
            }
            catch (Exception exception)
            {
                result.text= exception.Message;
            }
            return result;
        }
    }
}
