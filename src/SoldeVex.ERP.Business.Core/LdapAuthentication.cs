/*
 * Checks a user's password against an LDAP directory and returns that user's ERP identity. Login
 * reads four LDAP settings from LoginConfig and finds the matching row in base_sys_user. It then
 * binds to the directory with the row's ldap_id and the given password. A V_Authentication is
 * filled from the row only when the bind succeeds. Any missing setting, query error, unknown user
 * or exception ends with null, and exceptions are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ERP.Data.Access;
using System.ServiceModel;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.SolreraERP.Product.Core.Utility.LDAP;
using System.Data;
using log4net;
using System.Reflection;

namespace SoldeVex.ERP.Business.Core
{
    public class LdapAuthentication
    {
        private DbAccess database;

        public LdapAuthentication()
        {
            database = new DbAccess();
        }

        /// <summary>
        /// Lets a caller pass in its own DbAccess, so the lookup and LoginConfig share that
        /// connection instead of opening a new one.
        /// </summary>
        public LdapAuthentication(DbAccess _database)
        {
            database = _database;
        }

        ~LdapAuthentication()
        {
            GC.Collect();
        }

        /// <summary>
        /// Returns null for every failure path, so callers can't tell a wrong password from a
        /// missing setting or a database error except through the log.
        /// </summary>
        public V_Authentication Login(string userid, string password)
        {
            string msg = string.Empty;
            LoginConfig loginConfig = new LoginConfig(database);
            V_Authentication authentication = null;
            try
            {
                string LDAP_Domain = loginConfig.BASE_LDAP_DOMAIN;
                string BASE_LDAP_PATH_ENTRY = loginConfig.BASE_LDAP_PATH_ENTRY;
                string LDAP_UserName_Pattern = loginConfig.BASE_LDAP_USERNAME_PATTERN;
                string LDAP_UserSearchFilter = loginConfig.BASE_LDAP_USER_SEARCH_FILTER;

                // All four settings must be non-blank; the FaultException thrown here is caught by
                // the catch below, so Login still returns null.
                if (string.IsNullOrWhiteSpace(LDAP_Domain) ||
                    string.IsNullOrWhiteSpace(BASE_LDAP_PATH_ENTRY) ||
                    string.IsNullOrWhiteSpace(LDAP_UserName_Pattern) ||
                    string.IsNullOrWhiteSpace(LDAP_UserSearchFilter))
                {
                    throw new FaultException("Parameter LDAP not fully specified.");
                }

                SoldeVex.SolreraERP.Product.Core.Utility.LDAP.LdapAuthentication ldapAuthentication = new SoldeVex.SolreraERP.Product.Core.Utility.LDAP.LdapAuthentication(BASE_LDAP_PATH_ENTRY, LDAP_UserName_Pattern, LDAP_UserSearchFilter);
                DBParameter[] dbParameters = new DBParameter[] {  new DBParameter() { ParameterName = "@user_id", DbType = DbType.String, Value = userid}};
                DBParameter[] returnParameter = new DBParameter[] { };
                // Matches the input against either user_id or ldap_id, so a user may sign in with
                // either; when several rows match, only the first is used.
                string strQuery = "SELECT user_id,format_name,instance,ldap_id FROM base_sys_user  WITH(NOLOCK) WHERE user_id = @user_id OR ldap_id = @user_id";
             
                List<Dictionary<string, object>> dicCheck = database.ExecuteToDictionary(dbParameters, ref returnParameter, strQuery, ref msg);

                // A non-empty msg means the query reported an error, so the user is treated as not
                // found.
                if (string.IsNullOrWhiteSpace(msg))
                {
                    if (dicCheck.Count() > 0)
                    {
                        // The directory bind uses the stored ldap_id, not the typed value, so
                        // typing the ERP user_id still authenticates against the linked LDAP
                        // account.
                        string user = dicCheck.First()["ldap_id"].ToString();
                        bool isAuthenticated = ldapAuthentication.IsAuthenticated(LDAP_Domain, user, password);
                        if (isAuthenticated)
                        {
                            authentication = new V_Authentication();
                            authentication.UserID = dicCheck.First()["user_id"].ToString();
                            authentication.FullName = dicCheck.First()["format_name"].ToString();
                            authentication.Landscape = dicCheck.First()["instance"].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                // Logs the full exception, including stack trace, while the caller only sees a
                // null result.
                Log.Error(ex.Message, ex);
            }
            return authentication;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
