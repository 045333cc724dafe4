/*
 * Validates WCF user name and password credentials through either LdapAuthentication or
 * Authentication, as chosen by the LoginConfig setting BASE_LOGIN_TYPE, and records the outcome in
 * base_sys_user and log_audit_login. A failed login increments the user's failure counter, locks
 * the account once the counter reaches the BASE_PWD_LOCK_NUM application parameter, writes an
 * audit row and throws a FaultException. A successful login is still refused when the user is
 * locked or awaiting approval. Otherwise a success row is written and the counters are reset.
 * Returning without an exception is what accepts the credentials.
 */
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core;
using System;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Data;
using Unity;
using System.IdentityModel.Policy;
using System.Security.Principal;

namespace SoldeVex.ERP.Business.Core
{
    public class CustomUserNameValidator : UserNamePasswordValidator
    {
        /// <summary>
        /// Every statement shares the one DbAccess created here. The error strings the statements
        /// return are not read, so the outcome depends only on Authen and on the row counts.
        /// </summary>
        public override void Validate(string userName, string password)
        {
            V_Authentication Authen = null;
            DbAccess database = new DbAccess();
            LoginConfig c_LoginConfig = new LoginConfig(database);

            // The setting is compared as a string: only the exact value "2" routes to
            // LdapAuthentication, and any other value, including null, goes to Authentication.
            if (c_LoginConfig.BASE_LOGIN_TYPE == "2")
            {
                LdapAuthentication ldapAuthentication = new LdapAuthentication(database);
                Authen = ldapAuthentication.Login(userName, password);
                
            }
            else
            {
                Authentication c_Authen = new Authentication(database);
                Authen = c_Authen.Login(userName, password);
            }

            // A null Authen counts as bad credentials. The steps below run in order: increment
            // numerrlogon, compare it with the lock threshold, then either lock, log and throw, or
            // just log and throw.
            if (Authen == null)
            {
                DBParameter[] dbParam = new[]
                        {
                            new DBParameter(){ParameterName = "@user_id", DbType = DbType.String, Value = userName}
                        };


                DBParameter[] dbOut = new DBParameter[]
                        {

                        };

                // The counter is incremented before the threshold check so that this failure
                // counts. For example, with BASE_PWD_LOCK_NUM at 3, a user at 2 failures moves to
                // 3 and the next query matches them.
                string sqlDbUser = "UPDATE [dbo].[base_sys_user] SET [numerrlogon] = [numerrlogon] + 1 WHERE user_id = @user_id ";

                string sError1 = string.Empty;
                database.ExecuteToDictionary(dbParam, ref dbOut, sqlDbUser, ref sError1);


                DBParameter[] dbParam2 = new[]
                        {
                            new DBParameter(){ParameterName = "@user_id", DbType = DbType.String, Value = userName}
                        };


                DBParameter[] dbOut2 = new DBParameter[]
                        {

                        };

                // Returns the user's row only when numerrlogon has reached the threshold from
                // whichever row TOP(1) yields. If no BASE_PWD_LOCK_NUM row exists, the subquery is
                // NULL, no row matches, and the account is not locked.
                string sqlDbUser2 = " SELECT [user_id],format_name,instance FROM base_sys_user  WITH(NOLOCK) WHERE [user_id] = @user_id AND numerrlogon >= ( SELECT TOP(1) param_value FROM dbo.base_param_application WHERE param_name = 'BASE_PWD_LOCK_NUM') ";
                string sError2 = string.Empty;
                var usersOverLockLimit = database.ExecuteToDictionary(dbParam2, ref dbOut2, sqlDbUser2, ref sError2);
                // A row here means the user exists and is at or over the limit. An unknown user
                // name matches no row and falls through to the generic failure below.
                if (usersOverLockLimit.Count() > 0)
                {
                    DBParameter[] dbParam3 = new[]
                        {
                            new DBParameter(){ParameterName = "@user_id", DbType = DbType.String, Value = userName}
                        };


                    DBParameter[] dbOut3 = new DBParameter[]
                        {

                        };

                    // Sets locked to the string '1', the same value the success path checks before
                    // it admits a user.
                    string sqlDbUser3 = "UPDATE [dbo].[base_sys_user] SET [locked] = '1' WHERE user_id = @user_id ";

                    string sError3 = string.Empty;
                    database.ExecuteToDictionary(dbParam3, ref dbOut3, sqlDbUser3, ref sError3);

                    // Log
                    string sLogUser = "INSERT INTO [dbo].[log_audit_login] ([landscape],[user_id],[emp_id],[ldap_id],[login_dt],[failed_status],[login_status],[err_message],[lock_status]) "
                        + " VALUES ('100', @user_id, @user_id, @user_id, '', '1', 'E', 'User is Locked', '1') ";
                    DBParameter[] dbParam4 = new[]
                        {
                            new DBParameter(){ParameterName = "@user_id", DbType = DbType.String, Value = userName},
                            new DBParameter(){ParameterName = "@logindate", DbType = DbType.String, Value = DateTime.Now.ToString("yyyyMMddHHmmss")}
                    };

                    DBParameter[] dbOut4 = new DBParameter[] { };
                    string sError4 = string.Empty;
                    database.ExecuteToDictionary(dbParam4, ref dbOut4, sLogUser, ref sError4);

                    // Throwing rejects the login. The lock update and the audit row above are
                    // written first, so they are in the database before the exception leaves.
                    throw new FaultException("User is Locked");
                }

                DBParameter[] dbParam5 = new[]
                        {
                            new DBParameter(){ParameterName = "@user_id", DbType = DbType.String, Value = userName},
                            new DBParameter(){ParameterName = "@logindate", DbType = DbType.String, Value = DateTime.Now.ToString("yyyyMMddHHmmss")}
                        };


                DBParameter[] dbOut5 = new DBParameter[]
                        {

                        };

                string sqlDbUser5 = "INSERT INTO [dbo].[log_audit_login] ([landscape],[user_id],[emp_id],[ldap_id],[login_dt],[failed_status],[login_status],[err_message],[lock_status]) "
                        + " VALUES ('100', @user_id, @user_id, @user_id, '', '1', 'E', 'Unknown username or password', '0') ";
                string sError5 = string.Empty;
                database.ExecuteToDictionary(dbParam5, ref dbOut5, sqlDbUser5, ref sError5);

                // Reached when the failure count is still below the threshold; the audit row
                // records lock_status '0'.
                throw new FaultException("Unknown username or password");
            }

            // This is always true at this point, because every null path above ends in a throw.
            if (Authen != null)
            {


                DBParameter[] dbParam = new[]
                        {
                            new DBParameter(){ParameterName = "@user_id", DbType = DbType.String, Value = userName},
                            new DBParameter(){ParameterName = "@password", DbType = DbType.String, Value = password},
                        };


                DBParameter[] dbOut = new DBParameter[]
                        {

                        };

                // Both status queries run before either one is checked.
                string sqlDbUser = "SELECT [user_id],format_name,instance FROM base_sys_user  WITH(NOLOCK) WHERE user_id = @user_id AND [locked] = '1' ";
                string sError = string.Empty;
                var lockedUsers = database.ExecuteToDictionary(dbParam, ref dbOut, sqlDbUser, ref sError);


                DBParameter[] dbParam2 = new[]
                        {
                            new DBParameter(){ParameterName = "@user_id", DbType = DbType.String, Value = userName},
                            new DBParameter(){ParameterName = "@password", DbType = DbType.String, Value = password},
                        };


                DBParameter[] dbOut2 = new DBParameter[]
                        {

                        };

                string sqlDbUser2 = "SELECT [user_id],format_name,instance FROM base_sys_user  WITH(NOLOCK) WHERE user_id = @user_id AND [approval] = '1' ";
                string sError2 = string.Empty;
                var usersAwaitingApproval = database.ExecuteToDictionary(dbParam2, ref dbOut2, sqlDbUser2, ref sError2);

                // Lock is checked before approval, so a user who is both locked and awaiting
                // approval gets the lock message.
                if (lockedUsers.Count() > 0)
                {
                    DBParameter[] dbParam3 = new[]
                        {
                            new DBParameter(){ParameterName = "@user_id", DbType = DbType.String, Value = userName},
                            new DBParameter(){ParameterName = "@logindate", DbType = DbType.String, Value = DateTime.Now.ToString("yyyyMMddHHmmss")}
                        };


                    DBParameter[] dbOut3 = new DBParameter[]
                        {

                        };

                    string sqlDbUser3 = "INSERT INTO [dbo].[log_audit_login] ([landscape],[user_id],[emp_id],[ldap_id],[login_dt],[failed_status],[login_status],[err_message],[lock_status]) "
                        + " VALUES ('100', @user_id, @user_id, @user_id, '', '1', 'E', 'User is Locked', '1') ";
                    string sError3 = string.Empty;
                    database.ExecuteToDictionary(dbParam3, ref dbOut3, sqlDbUser3, ref sError3);

                    // Unlike the failure path, this leaves the counters untouched, so a locked
                    // user's numerrlogon keeps its value.
                    throw new FaultException("User is Locked, Please Contact your HR Helpdesk");
                }

                if (usersAwaitingApproval.Count() > 0)
                {
                    DBParameter[] dbParam3 = new[]
                        {
                            new DBParameter(){ParameterName = "@user_id", DbType = DbType.String, Value = userName},
                            new DBParameter(){ParameterName = "@logindate", DbType = DbType.String, Value = DateTime.Now.ToString("yyyyMMddHHmmss")}
                        };


                    DBParameter[] dbOut3 = new DBParameter[]
                        {

                        };

                    string sqlDbUser3 = "INSERT INTO [dbo].[log_audit_login] ([landscape],[user_id],[emp_id],[ldap_id],[login_dt],[failed_status],[login_status],[err_message],[lock_status]) "
                        + " VALUES ('100', @user_id, @user_id, @user_id, '', '1', 'E', 'User need Approval', '1') ";
                    string sError3 = string.Empty;
                    database.ExecuteToDictionary(dbParam3, ref dbOut3, sqlDbUser3, ref sError3);

                    // The approval refusal also writes its audit row before throwing, with
                    // lock_status '1'.
                    throw new FaultException("Users in the stage of the process of waiting for approval, Please Contact your HR Helpdesk");
                }


                DBParameter[] dbParam7 = new[]
                        {
                            new DBParameter(){ParameterName = "@user_id", DbType = DbType.String, Value = userName},
                            new DBParameter(){ParameterName = "@logindate", DbType = DbType.String, Value = DateTime.Now.ToString("yyyyMMddHHmmss")}
                        };


                DBParameter[] dbOut7 = new DBParameter[]
                        {

                        };

                // Success row: failed_status '0', login_status 'I', and @logindate as a 14-digit
                // yyyyMMddHHmmss timestamp.
                string sqlDbUser7 = "INSERT INTO [dbo].[log_audit_login] ([landscape],[user_id],[emp_id],[ldap_id],[login_dt],[failed_status],[login_status],[err_message],[lock_status]) "
                        + " VALUES ('100', @user_id, @user_id, @user_id, @logindate, '0', 'I', '', '0') ";
                string sError7 = string.Empty;
                database.ExecuteToDictionary(dbParam7, ref dbOut7, sqlDbUser7, ref sError7);


                DBParameter[] dbParam1 = new[]
                        {
                            new DBParameter(){ParameterName = "@user_id", DbType = DbType.String, Value = userName},
                            new DBParameter(){ParameterName = "@password", DbType = DbType.String, Value = password},
                        };


                DBParameter[] dbOut1 = new DBParameter[]
                        {

                        };

                // Resets both failure counters so that a later failure starts counting from one.
                // This runs only after the lock and approval checks have passed and the success
                // row is written.
                string sqlDbUser1 = "UPDATE [dbo].[base_sys_user] SET [numerrlogon] = 0, [numerrlogon_locked] = 0 WHERE user_id = @user_id";
                string sError1 = string.Empty;
                // The same reset is sent through ExecuteNonQuery and then ExecuteToDictionary;
                // setting the counters to 0 twice still leaves them at 0.
                database.ExecuteNonQuery(dbParam1, ref dbOut1, false, sqlDbUser1, ref sError1);
                database.ExecuteToDictionary(dbParam1, ref dbOut1, sqlDbUser1, ref sError1);
                
            }

        } 

    }
}
