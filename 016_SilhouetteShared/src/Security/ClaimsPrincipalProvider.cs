namespace Silhouette.Shared.Security
{
    using System.Security.Claims;

    /// <summary>
    /// ClaimsPrincipal implementation of <see cref="IClaimsPrincipalProvider" />
    /// </summary>
    public class ClaimsPrincipalProvider : IClaimsPrincipalProvider
    {
        /// <summary>
        /// The claims principal.
        /// </summary>
        /// <value>
        /// Returns the current principal associated with the current application thread.
        /// </value>
        public ClaimsPrincipal CurrentClaimsPrincipal => ClaimsPrincipal.Current;
    }
}
