// Stand-in for Microsoft.Owin (package not served): the request's pending sign-in.
using System.Security.Claims;

namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        /// <summary>The sign-in for authentication middleware to issue with the response (security.SignIn).</summary>
        AuthenticationResponseGrant AuthenticationResponseGrant { get; set; }
    }
}
