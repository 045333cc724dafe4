using System;
using System.Linq;
using System.Security.Principal;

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
            return _roles.Contains(role);
        }

        protected virtual void EnsureRoles()
        {
            if (_identity.Name == "test1")
            {
                this._roles = new string[] { "ADMIN" };
            }
            else
            {
                this._roles = new string[] { "USER" };
            }
        }
    }
}
