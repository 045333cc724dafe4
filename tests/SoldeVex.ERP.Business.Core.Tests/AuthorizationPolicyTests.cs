/*
 * Tests that AuthorizationPolicy.Evaluate turns the identity under the context's "Identities"
 * property into a principal stored under "Principal", with roles taken from base_sys_user_role.
 * They also check that CustomPrincipalIdentity gives the same IsInRole answers, and that a context
 * with no identities is refused.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using System.Security.Principal;
using SoldeVex.ERP.Business.Core;
using Xunit;

namespace SoldeVex.ERP.Business.Core.Tests
{
    public class AuthorizationPolicyTests
    {
        /// <summary>
        /// A minimal evaluation context. Only Properties holds data; ClaimSets is null and added
        /// claim sets are dropped.
        /// </summary>
        private class Context : EvaluationContext
        {
            private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
            public override int Generation { get { return 0; } }
            public override IDictionary<string, object> Properties { get { return properties; } }
            public override System.Collections.ObjectModel.ReadOnlyCollection<ClaimSet> ClaimSets { get { return null; } }
            public override void AddClaimSet(IAuthorizationPolicy policy, ClaimSet claimSet) { }
            public override void RecordExpirationTime(DateTime expirationTime) { }
        }

        private static IPrincipal Evaluate(string name)
        {
            Context context = new Context();
            context.Properties["Identities"] = new List<IIdentity> { new GenericIdentity(name) };
            object state = null;
            // Evaluate must report true; the principal is then read back from the "Principal"
            // property.
            Assert.True(new AuthorizationPolicy().Evaluate(context, ref state));
            return (IPrincipal)context.Properties["Principal"];
        }

        [Fact]
        public void Evaluate_GivesTheUserTheActiveApprovedRolesOfBaseSysUserRole()
        {
            TestDatabase.Create();
            // Traced: ann's ADMIN counts, since its role flag is '1' and its user-role flag is
            // '0'. Her OLD role is inactive, and bob's ADMIN has user-role flag '1', so neither
            // counts. test1 has no rows and gets no role.
            TestDatabase.Exec("INSERT INTO base_cust_role VALUES ('ADMIN', '1'), ('USER', '1'), ('OLD', '0')");
            TestDatabase.Exec("INSERT INTO base_sys_user_role VALUES ('ann', 'ADMIN', '0'), ('ann', 'OLD', '0'), ('bob', 'USER', '0'), ('bob', 'ADMIN', '1')");

            IPrincipal ann = Evaluate("ann");
            Assert.True(ann.IsInRole("ADMIN"));
            Assert.False(ann.IsInRole("OLD"));
            Assert.False(ann.IsInRole("USER"));
            Assert.True(Evaluate("bob").IsInRole("USER"));
            Assert.False(Evaluate("bob").IsInRole("ADMIN"));
            Assert.False(Evaluate("test1").IsInRole("ADMIN"));

            Assert.True(new CustomPrincipalIdentity { Identity = new GenericIdentity("ann") }.IsInRole("ADMIN"));
            Assert.False(new CustomPrincipalIdentity { Identity = new GenericIdentity("test1") }.IsInRole("ADMIN"));
        }

        [Fact]
        public void Evaluate_WithoutIdentitiesFails()
        {
            object state = null;
            // With no "Identities" entry, Evaluate throws a plain Exception with this message
            // rather than returning false.
            Exception ex = Assert.Throws<Exception>(() => new AuthorizationPolicy().Evaluate(new Context(), ref state));
            Assert.Equal("No Identity found", ex.Message);
        }
    }
}
