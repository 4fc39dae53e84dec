/*
 * Writes a staff user's type and permission levels onto a ClaimsIdentity as claims.
 * SetClaimsForStaffUser first sets the staff_user_type claim, then strips the rights claims and
 * writes each of the nine rights again. SetClaimValue adds a claim when none of that type exists.
 * It replaces the first claim of that type when the value differs, and leaves it alone when the
 * value already matches.
 */
using Silhouette.DataAccess.Domain;
using System.Security.Claims;

namespace Silhouette.Shared.Security
{
  public static class ClaimsIdentityExtensions
  {
    private static void SetClaimsForStaffUser(this ClaimsIdentity identity, IUserInfo userInfo)
    {
      identity.SetClaimValue("staff_user_type", userInfo.Type.ToString());
      // The rights claims are cleared first, so AddRightsClaims normally adds new claims instead
      // of comparing against the old values.
      RemoveExistingRightsClaims(identity);
      // The user info is passed on as its permissions, so each rights value is read straight from
      // it.
      identity.AddRightsClaims(userInfo);
    }

    private static void AddRightsClaims(this ClaimsIdentity identity, IUserPermissions userPermissions)
    {
      // Each right is stored as its enum's integer value in text, e.g. a rights value of 5 becomes
      // the claim value "5".
      identity.SetClaimValue("AssessmentRights", ((int)userPermissions.AssessmentRights).ToString());
      identity.SetClaimValue("ImagingRights", ((int)userPermissions.ImagingRights).ToString());
      identity.SetClaimValue("OrderRights", ((int)userPermissions.OrderRights).ToString());
      identity.SetClaimValue("OrganizationRights", ((int)userPermissions.OrganizationRights).ToString());
      identity.SetClaimValue("PatientRights", ((int)userPermissions.PatientRights).ToString());
      identity.SetClaimValue("ProductRights", ((int)userPermissions.ProductRights).ToString());
      identity.SetClaimValue("UnitRights", ((int)userPermissions.UnitRights).ToString());
      identity.SetClaimValue("UserRights", ((int)userPermissions.UserRights).ToString());
      identity.SetClaimValue("WoundRights", ((int)userPermissions.WoundRights).ToString());
    }

    private static void SetClaimValue(this ClaimsIdentity identity, string claimType, string claimValue)
    {
      var existingClaim = identity.FindFirst(claimType);
      if (existingClaim == null)
      {
        identity.AddClaim(new Claim(claimType, claimValue));
      }
      else if (existingClaim.Value != claimValue)
      {
        // Only the first claim of this type is replaced; any further duplicates remain.
        identity.RemoveClaim(existingClaim);
        identity.AddClaim(new Claim(claimType, claimValue));
      }
    }

    private static void RemoveExistingRightsClaims(ClaimsIdentity identity)
    {
      // A null identity is ignored here and does not throw.
      if (identity == null)
      {
        return;
      }

      var claimTypes = new[]{"AssessmentRights", "ImagingRights",
                              "OrderRights", "OrganizationRights",
                              "PatientRights", "ProductRights",
                              "UnitRights", "UserRights", "WoundRights" };

      foreach (var claimType in claimTypes)
      {
        // Only the first claim of each type is removed, so a second claim of the same type would
        // survive.
        var existingClaim = identity.FindFirst(claimType);
        if (existingClaim != null)
        {
          identity.RemoveClaim(existingClaim);
        }
      }
    }
  }
}
