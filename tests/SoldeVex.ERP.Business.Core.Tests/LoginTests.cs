/*
 * Checks login three ways: through service sessions, through the user name validator with its
 * failure counter and lock, and against an LDAP directory. The session and validator tests use the
 * seeded admin user with password admin and read back user columns and log_audit_login rows.
 * LdapDirectory runs a private slapd that xUnit shares across LdapLoginTests through
 * IClassFixture; each of those tests points the LDAP parameters at its port, sets login type 2 and
 * adds user E100 with ldap_id jdoe.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core;
using Xunit;

namespace SoldeVex.ERP.Business.Core.Tests
{
    public class SessionTests
    {
        public SessionTests()
        {
            TestDatabase.Create(seed: true);
        }

        [Fact]
        public void Login_OpensASessionThatRemoveSessionEnds()
        {
            DevelopmentObjectService service = new DevelopmentObjectService();

            V_Authentication auth = service.Login("admin", "admin");

            Assert.Equal(new[] { "admin", "Administrator", "00000" }, new[] { auth.UserID, auth.FullName, auth.Landscape });
            Assert.Equal("Hello admin", service.Test(auth.Token));
            Assert.Equal("admin", service.GetSession(auth.Token).UserID);
            // After RemoveSession the token is refused with a FaultException whose message
            // contains the token.
            service.RemoveSession(auth.Token);
            FaultException fault = Assert.Throws<FaultException>(() => service.Test(auth.Token));
            Assert.Contains(auth.Token, fault.Message);
            Assert.Throws<FaultException>(() => service.GetSession(auth.Token));
        }

        [Fact]
        public void Login_WithAWrongPasswordGivesNull()
        {
            Assert.Null(new DevelopmentObjectService().Login("admin", "wrong"));
        }
    }

    public class CustomUserNameValidatorTests
    {
        public CustomUserNameValidatorTests()
        {
            TestDatabase.Create(seed: true);
        }

        private static object Admin(string column)
        {
            return TestDatabase.Scalar("SELECT " + column + " FROM base_sys_user WHERE user_id = 'admin'");
        }

        private static string Fail(string password)
        {
            // Returns the message of the FaultException a refused Validate throws.
            return Assert.Throws<FaultException>(() => new CustomUserNameValidator().Validate("admin", password)).Message;
        }

        [Fact]
        public void Validate_CountsWrongPasswordsAndLocksAtTheLimit()
        {
            // With the seeded data, the first two wrong passwords count up and are logged with
            // lock_status 0; the third locks the user.
            Assert.Equal("Unknown username or password", Fail("wrong"));
            Assert.Equal(1, Admin("numerrlogon"));
            Assert.Equal(1L, TestDatabase.Scalar("SELECT COUNT(*) FROM log_audit_login WHERE err_message = 'Unknown username or password' AND lock_status = '0'"));

            Assert.Equal("Unknown username or password", Fail("wrong"));
            Assert.Equal("User is Locked", Fail("wrong"));
            Assert.Equal("1", Admin("locked"));
            Assert.Equal(1L, TestDatabase.Scalar("SELECT COUNT(*) FROM log_audit_login WHERE err_message = 'User is Locked' AND lock_status = '1'"));

            // Once locked, even the right password is refused, with a different text.
            Assert.Equal("User is Locked, Please Contact your HR Helpdesk", Fail("admin"));
        }

        [Fact]
        public void Validate_RefusesAUserAwaitingApproval()
        {
            TestDatabase.Exec("UPDATE base_sys_user SET approval = '1'");
            Assert.Equal("Users in the stage of the process of waiting for approval, Please Contact your HR Helpdesk", Fail("admin"));
        }

        [Fact]
        public void Validate_AcceptsTheRightPasswordAndResetsTheCount()
        {
            // Nonzero counters beforehand make the reset visible.
            TestDatabase.Exec("UPDATE base_sys_user SET numerrlogon = 2, numerrlogon_locked = 1");

            new CustomUserNameValidator().Validate("admin", "admin");

            Assert.Equal(0, Admin("numerrlogon"));
            Assert.Equal(0, Admin("numerrlogon_locked"));
            Assert.Equal(1L, TestDatabase.Scalar("SELECT COUNT(*) FROM log_audit_login WHERE login_status = 'I' AND failed_status = '0' AND login_dt <> ''"));
        }
    }

    /// <summary>
    /// A private OpenLDAP slapd on 127.0.0.1, from the test data in ldap/, for the tests of one class.
    /// </summary>
    public sealed class LdapDirectory : IDisposable
    {
        public readonly int Port;
        private readonly string folder;

        public LdapDirectory()
        {
            folder = Path.Combine(Path.GetTempPath(), "soldevex-ldap-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            string conf = Path.Combine(folder, "slapd.conf");
            // A unique folder per instance gets the slapd.conf template with each DIR replaced by
            // its path.
            File.WriteAllText(conf, File.ReadAllText(Path.Combine(TestDatabase.Root, "tests", "SoldeVex.ERP.Business.Core.Tests", "ldap", "slapd.conf")).Replace("DIR", folder));
            Run("/usr/sbin/slapadd", "-f " + conf + " -l " + Path.Combine(TestDatabase.Root, "tests", "SoldeVex.ERP.Business.Core.Tests", "ldap", "people.ldif"));
            // Port 0 lets the system pick a free port; the listener is stopped so slapd can bind
            // it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Run("/usr/sbin/slapd", "-f " + conf + " -h ldap://127.0.0.1:" + Port + "/");
            // Waits up to 50 tries of 100 ms, about five seconds, and continues either way.
            for (int i = 0; i < 50 && !Listening(); i++)
                Thread.Sleep(100);
        }

        private bool Listening()
        {
            try
            {
                using (new TcpClient("127.0.0.1", Port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static void Run(string file, string arguments)
        {
            // Fails unless the program exits with 0, so slapd must return while its server keeps
            // running.
            using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        public void Dispose()
        {
            string pid = Path.Combine(folder, "slapd.pid");
            // The process id comes from slapd.pid when present; the pause gives the process time
            // to end before the folder and its contents are deleted.
            if (File.Exists(pid))
                Process.GetProcessById(int.Parse(File.ReadAllText(pid).Trim())).Kill();
            Thread.Sleep(200);
            Directory.Delete(folder, true);
        }
    }

    public class LdapLoginTests : IClassFixture<LdapDirectory>
    {
        public LdapLoginTests(LdapDirectory directory)
        {
            TestDatabase.Create(seed: true);
            // Points the LDAP path at the fixture's port under dc=soldevex,dc=local.
            TestDatabase.Exec("UPDATE base_param_application SET param_value = @path WHERE param_name = 'BASE_LDAP_PATH_ENTRY'",
                new DBParameter("@path", "LDAP://127.0.0.1:" + directory.Port + "/dc=soldevex,dc=local"));
            TestDatabase.Exec("UPDATE base_param_application SET param_value = '2' WHERE param_name = 'BASE_LOGIN_TYPE'");
            TestDatabase.Exec("INSERT INTO base_sys_user (user_id, format_name, instance, ldap_id) VALUES ('E100', 'John Doe', '00000', 'jdoe')");
        }

        [Fact]
        public void Validate_LetsTheDirectoryDecide()
        {
            new CustomUserNameValidator().Validate("E100", "ldap-secret");
            Assert.Equal(1L, TestDatabase.Scalar("SELECT COUNT(*) FROM log_audit_login WHERE user_id = 'E100' AND login_status = 'I'"));
            Assert.Throws<FaultException>(() => new CustomUserNameValidator().Validate("E100", "wrong"));
        }

        [Fact]
        public void Login_FindsTheUserByUserIdOrLdapId()
        {
            // The user is found by user_id or by ldap_id; a wrong password or unknown name gives
            // null.
            Assert.Equal("E100", new LdapAuthentication().Login("E100", "ldap-secret").UserID);
            Assert.Equal("John Doe", new LdapAuthentication().Login("jdoe", "ldap-secret").FullName);
            Assert.Null(new LdapAuthentication().Login("jdoe", "wrong"));
            Assert.Null(new LdapAuthentication().Login("nobody", "ldap-secret"));
        }

        [Fact]
        public void Login_WithoutTheLdapParametersGivesNull()
        {
            // Without the user search filter parameter, login gives null rather than throwing.
            TestDatabase.Exec("DELETE FROM base_param_application WHERE param_name = 'BASE_LDAP_USER_SEARCH_FILTER'");
            Assert.Null(new LdapAuthentication().Login("E100", "ldap-secret"));
        }
    }
}
