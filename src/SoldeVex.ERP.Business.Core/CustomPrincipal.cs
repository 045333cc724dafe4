/*
 * Supplies a thread principal whose roles are read from the database for the identity's name. Only
 * roles that are active, and whose user link has approval '0', are counted. Roles and IsInRole
 * both run the query on each call.
 */
using System;
using System.Linq;
using System.Security.Principal;
using SoldeVex.ERP.Data.Access;

namespace SoldeVex.ERP.Business.Core
{
    internal class CustomPrincipal : IPrincipal
    {
        private IIdentity _identity;
        private string[] _roles;

        public CustomPrincipal(IIdentity identity)
        {
            _identity = identity;
        }      

        /// <summary>
        /// Null when the thread's principal is unset or of another type, since the as cast yields
        /// null rather than throwing.
        /// </summary>
        public static CustomPrincipal Current
        {
            get
            {
                return System.Threading.Thread.CurrentPrincipal as CustomPrincipal;
            }
        }

        public IIdentity Identity
        {
            get
            {
                return _identity;
            }
        }

        public string[] Roles
        {
            get
            {
                EnsureRoles();
                return _roles;
            }
        }

        public bool IsInRole(string role)
        {
            EnsureRoles();
            // Exact, case-sensitive string match against the role_id values just loaded.
            return _roles.Contains(role);
        }

        /// <summary>
        /// Replaces _roles with a fresh query result every time it runs, so a role change in the
        /// database shows on the next check; an override can change where roles come from.
        /// </summary>
        protected virtual void EnsureRoles()
        {
            DBParameter[] output = new DBParameter[0];
            string error = string.Empty;
            this._roles = new DbAccess().ExecuteToDictionary(new DBParameter[] { new DBParameter("@user_id", _identity.Name) }, ref output,
                "SELECT ru.role_id FROM base_sys_user_role AS ru WITH(NOLOCK) INNER JOIN base_cust_role AS r WITH(NOLOCK) ON ru.role_id = r.role_id " +
                "WHERE ru.user_id = @user_id AND r.active = '1' AND ru.approval = '0'", ref error).Select(row => row["role_id"].ToString()).ToArray();
        }
    }
}
