/*
 * Implements IPrincipal by holding a settable identity and answering each role check through a new
 * CustomPrincipal built from that identity.
 */
using System.Security.Principal;

namespace SoldeVex.ERP.Business.Core
{
    public class CustomPrincipalIdentity : System.Security.Principal.IPrincipal
    {
        private IIdentity identity;

        public IIdentity Identity
        {
            get { return identity; }
            set { identity = value; }
        }

        public bool IsInRole(string role)
        {
            return new CustomPrincipal(identity).IsInRole(role);
        }
    }
}
