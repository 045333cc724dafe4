/*
 * Supplies a WCF authorization policy that wraps the first identity from the "Identities"
 * evaluation property in a CustomPrincipal and stores it under "Principal". Evaluate relies on
 * GetClientIdentity, which throws when that property is missing, is not an identity list, or is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IdentityModel.Policy;
using System.IdentityModel.Claims;
using System.Security.Principal;
using System.ServiceModel;

namespace SoldeVex.ERP.Business.Core
{
    class AuthorizationPolicy : IAuthorizationPolicy
    {
        /// <summary>
        /// Generated once per instance, so Id stays the same for this policy's lifetime.
        /// </summary>
        private Guid _id = Guid.NewGuid();

        public bool Evaluate(EvaluationContext evaluationContext, ref object state)
        {
            IIdentity client = GetClientIdentity(evaluationContext);
            evaluationContext.Properties["Principal"] = new CustomPrincipal(client);

            // Returning true tells WCF that this policy needs no further Evaluate calls.
            return true;
        }

        private IIdentity GetClientIdentity(EvaluationContext evaluationContext)
        {
            object obj;

            if (!evaluationContext.Properties.TryGetValue("Identities", out obj))
                throw new Exception("No Identity found");

            IList<IIdentity> identities = obj as IList<IIdentity>;
            if (identities == null || identities.Count <= 0)
                throw new Exception("No Identity found");

            // Only the first identity is used, and any further entries are ignored.
            return identities[0];
        }

        public ClaimSet Issuer
        {
            get { return ClaimSet.System; }
        }

        public string Id
        {
            get { return _id.ToString(); }
        }
    }
}
