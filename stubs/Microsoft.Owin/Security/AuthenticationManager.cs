// Stand-in for Microsoft.Owin (package not served): keeps the pending sign-in in security.SignIn /
// security.SignInProperties of the OWIN environment.
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Microsoft.Owin.Security
{
    internal class AuthenticationManager : IAuthenticationManager
    {
        private readonly IOwinContext context;

        public AuthenticationManager(IOwinContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public AuthenticationResponseGrant AuthenticationResponseGrant
        {
            get
            {
                var principal = context.Get<ClaimsPrincipal>("security.SignIn");
                if (principal == null) return null;
                return new AuthenticationResponseGrant(principal, new AuthenticationProperties(context.Get<IDictionary<string, string>>("security.SignInProperties")));
            }
            set
            {
                context.Set("security.SignIn", value?.Principal);
                context.Set("security.SignInProperties", value?.Properties?.Dictionary);
            }
        }
    }
}
