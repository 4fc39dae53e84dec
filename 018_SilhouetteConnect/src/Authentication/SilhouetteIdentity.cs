/*
 * Holds the signed-in user's claims in one static field and copies each assignment, null included,
 * onto Thread.CurrentPrincipal.
 */
#nullable enable
namespace Silhouette.Connect.Authentication
{
    using System.Security.Claims;
    using System.Threading;

    public static class SilhouetteIdentity
    {
        private static ClaimsPrincipal? current;

        public static ClaimsPrincipal? Current
        {
            get => current;
            set
            {
                Thread.CurrentPrincipal = value;
                current = value;
            }
        }
    }
}
