using System;
using System.DirectoryServices;

namespace SoldeVex.SolreraERP.Product.Core.Utility.LDAP
{
    /// <summary>
    /// Lets an LDAP directory decide a log-in: bind as the user, then find the user.
    /// </summary>
    public class LdapAuthentication
    {
        private readonly string pathEntry;
        private readonly string userNamePattern;
        private readonly string userSearchFilter;

        public LdapAuthentication(string pathEntry, string userNamePattern, string userSearchFilter)
        {
            this.pathEntry = pathEntry;
            this.userNamePattern = userNamePattern;
            this.userSearchFilter = userSearchFilter;
        }

        /// <summary>
        /// True when the bind as string.Format(userNamePattern, domain, user) succeeds and
        /// string.Format(userSearchFilter, user) finds the user.
        /// </summary>
        public bool IsAuthenticated(string domain, string user, string password)
        {
            try
            {
                using (DirectoryEntry entry = new DirectoryEntry(pathEntry, string.Format(userNamePattern, domain, user), password))
                using (DirectorySearcher searcher = new DirectorySearcher(entry))
                {
                    searcher.Filter = string.Format(userSearchFilter, user);
                    return searcher.FindOne() != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
