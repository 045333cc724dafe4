/*
 * Declares an internal class whose ResetPassword method accepts old and new passwords plus a user
 * id and returns a message string.
 */
using System.Linq;
using System.Text;
using SoldeVex.ERP.Data.Access;

namespace SoldeVex.ERP.Business.Core
{
    class UserAdministrationPassword
    {
        public string ResetPassword(string oldpass, string newpass, string userid)
        {
            string msg = "";
            try
            {
                StringBuilder str = new StringBuilder();
                str.Append("SELECT     TOP (1) role_id, emp_id   ");
            }
            catch
            {

            }
            return msg;
        }
    }
}
