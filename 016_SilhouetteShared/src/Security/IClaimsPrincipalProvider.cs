namespace Silhouette.Shared.Security
{
    using System.Security.Claims;

    /// <summary>
    /// Describes an instance that can provide access to the current claims principal.
    /// </summary>
    public interface IClaimsPrincipalProvider
    {
        /// <summary>
        /// The claims principal.
        /// </summary>
        /// <value>
        /// Returns the current principal associated with the current application thread.
        /// </value>
        ClaimsPrincipal CurrentClaimsPrincipal { get; }
    }
}
