/*
 * Authenticates each OWIN request against the signed-in Silhouette identity. A request is
 * authenticated only when its SilhouetteConnectToken cookie matches a GUID made once per process
 * and SilhouetteIdentity.Current holds a ClaimsIdentity. In every other case the handler returns a
 * ticket with a null identity, which leaves the request unauthenticated.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security.Infrastructure;
using Silhouette.Connect.Authentication;

namespace Silhouette.Connect.Infrastructure.Authentication
{
    public class SilhouetteIdentityAuthHandler : AuthenticationHandler<SilhouetteIdentityAuthMiddlewareOptions>
    {
        public const string SilhouetteConnectTokenCookieName = "SilhouetteConnectToken";
        /// <summary>
        /// Static readonly, so the value is created once per application domain and changes on
        /// every restart. Cookies issued before a restart no longer match.
        /// </summary>
        public static readonly string SilhouetteConnectRequestToken = Guid.NewGuid().ToString();

        protected override Task<Microsoft.Owin.Security.AuthenticationTicket> AuthenticateCoreAsync()
        {
            var cookie = Request.Cookies[SilhouetteConnectTokenCookieName];
            // A missing cookie reads as null, fails this comparison and is treated like a wrong
            // value.
            if (cookie != SilhouetteConnectRequestToken)
            {
                return Task.FromResult(new Microsoft.Owin.Security.AuthenticationTicket(null, null));
            }
            // The identity comes from process-wide state, not from the request. Every request with
            // a matching cookie gets the same current user.
            if (SilhouetteIdentity.Current?.Identity is ClaimsIdentity identity)
            {
                var properties = new Microsoft.Owin.Security.AuthenticationProperties();
                var ticket = new Microsoft.Owin.Security.AuthenticationTicket(identity, properties);
                return Task.FromResult(ticket);
            }
            return Task.FromResult(new Microsoft.Owin.Security.AuthenticationTicket(null, null));
        }
    }
}
