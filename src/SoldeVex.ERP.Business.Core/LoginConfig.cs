/*
 * Reads login settings (login type, and LDAP path, domain, username pattern and search filter)
 * from the application parameter table by name. Each property getter runs its own scalar query
 * through GetParamApplication. Values are never held between reads, so every access is a database
 * round trip and sees the current stored value.
 */
using System;
using System.Linq;
using System.Text;
using SoldeVex.ERP.Data.Access;
using System.Data;

namespace SoldeVex.ERP.Business.Core
{
    public class LoginConfig
    {
        private DbAccess dbaccess;

        public LoginConfig()
        {
            this.dbaccess = new DbAccess();
        }

        /// <summary>
        /// Lets a caller supply the DbAccess instance used for all lookups instead of creating a
        /// new one.
        /// </summary>
        public LoginConfig(DbAccess _dbaccess)
        {
            this.dbaccess = _dbaccess;
        }

        /// <summary>
        /// Looks up one parameter by exact name, passed as a typed string parameter rather than
        /// spliced into the SQL text; the first row's param_value comes back as a string.
        /// </summary>
        private string GetParamApplication(string param_name)
        {
            StringBuilder stb = new StringBuilder("");
            stb.Append("SELECT TOP(1) param_value FROM base_param_application WITH(NOLOCK)");
            stb.Append(" WHERE param_name = @param_name ");
            DBParameter[] param =new DBParameter[1]
            {
                new DBParameter(){ParameterName="@param_name",DbType=DbType.String,Value=param_name}
            };
            // Its starting value is replaced through the out argument of GetScalarData; the query
            // declares no output parameters.
            DBParameter[] outParam = new DBParameter[0];
            string result = this.dbaccess.GetScalarData(stb.ToString(), param, out outParam);
            return result;
        }

        public string BASE_LOGIN_TYPE
        {
            get
            {
                return GetParamApplication("BASE_LOGIN_TYPE");
            }
        }

        public string BASE_LDAP_PATH_ENTRY
        {
            get
            {
                return GetParamApplication("BASE_LDAP_PATH_ENTRY");
            }
        }

        public string BASE_LDAP_DOMAIN
        {
            get
            {
                return GetParamApplication("BASE_LDAP_DOMAIN");
            }
        }

        public string BASE_LDAP_USERNAME_PATTERN
        {
            get
            {
                return GetParamApplication("BASE_LDAP_USERNAME_PATTERN");
            }
        }

        public string BASE_LDAP_USER_SEARCH_FILTER
        {
            get
            {
                return GetParamApplication("BASE_LDAP_USER_SEARCH_FILTER");
            }
        }
    }
}
