using Microsoft.Owin.Security;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Web;

namespace Silhouette.Shared.Security
{
  public static class ClaimsPrincipalExtensions
  {
    /// <summary>
    /// Replaces the first claim of each incoming type and then reissues the sign-in through OWIN so
    /// the cookie carries the new claims. This needs a live HttpContext.
    /// </summary>
    public static void AddOrUpdateClaims(this ClaimsPrincipal claimsPrincipal, IEnumerable<Claim> claims)
    {
      if (claimsPrincipal == null) throw new ArgumentNullException(nameof(claimsPrincipal));
      var identity = claimsPrincipal.Identity as ClaimsIdentity;
      if (identity == null)
      {
        // A principal whose identity is not a ClaimsIdentity cannot hold claims, so updating is
        // refused rather than silently skipped.
        throw new ApplicationException("Cannot get identity from current user.");
      }

      foreach (var claim in claims)
      {
        var existing = identity.FindFirst(claim.Type);
        if (existing != null)
        {
          identity.RemoveClaim(existing);
        }

        // Add and replace existing
        identity.AddClaim(claim);
      }

      // IsPersistent keeps the reissued cookie across browser sessions instead of turning it into
      // a session cookie.
      var authenticationProperties = new AuthenticationProperties { IsPersistent = true };

      var authenticationManager = HttpContext.Current.GetOwinContext().Authentication;
      authenticationManager.AuthenticationResponseGrant =
        new AuthenticationResponseGrant(
          new ClaimsPrincipal(identity),
          authenticationProperties);
    }
  }
}
