// Stand-in for Microsoft.Owin (package not served): a sign-in an authentication middleware should issue.
using System.Linq;
using System.Security.Claims;

namespace Microsoft.Owin.Security
{
    public class AuthenticationResponseGrant
    {
        public AuthenticationResponseGrant(ClaimsPrincipal principal, AuthenticationProperties properties)
        {
            Principal = principal;
            Identity = principal?.Identities.FirstOrDefault();
            Properties = properties;
        }

        public ClaimsPrincipal Principal { get; }

        public ClaimsIdentity Identity { get; }

        public AuthenticationProperties Properties { get; }
    }
}
