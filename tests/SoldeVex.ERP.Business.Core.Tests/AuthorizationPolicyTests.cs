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
            Assert.True(new AuthorizationPolicy().Evaluate(context, ref state));
            return (IPrincipal)context.Properties["Principal"];
        }

        [Fact]
        public void Evaluate_GivesTest1TheAdminRoleAndOthersTheUserRole()
        {
            IPrincipal admin = Evaluate("test1");
            Assert.True(admin.IsInRole("ADMIN"));
            Assert.False(admin.IsInRole("USER"));
            Assert.True(Evaluate("someone").IsInRole("USER"));
        }

        [Fact]
        public void Evaluate_WithoutIdentitiesFails()
        {
            object state = null;
            Exception ex = Assert.Throws<Exception>(() => new AuthorizationPolicy().Evaluate(new Context(), ref state));
            Assert.Equal("No Identity found", ex.Message);
        }
    }
}
