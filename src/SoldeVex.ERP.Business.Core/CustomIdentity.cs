/*
 * Holds an identity as three settable values with no checks; IsAuthenticated defaults to false
 * until a caller sets it.
 */
using System.Security.Principal;

namespace SoldeVex.ERP.Business.Core
{
    public class CustomIdentity : IIdentity
    {
        #region IIdentity Members

        private string _authenticationType;
        public string AuthenticationType
        {
            get { return _authenticationType; }
            set { _authenticationType = value; }
        }

        private bool _isAuthenticated;
        public bool IsAuthenticated
        {
            get { return _isAuthenticated; }
            set { _isAuthenticated = value; }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        #endregion
    }
}
