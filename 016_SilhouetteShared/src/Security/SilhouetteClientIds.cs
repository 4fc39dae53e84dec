namespace Silhouette.Shared.Security
{
    /// <summary>
    /// Client ids of the Silhouette apps registered with the token service.
    /// </summary>
    public static class SilhouetteClientIds
    {
        /// <summary>
        /// Every known app's client id, as the database scripts name them. A token whose audience is one of these
        /// identifies that client when it carries no client_id claim.
        /// </summary>
        public static readonly string[] AllSilhouetteClientIds =
        {
            "silhouette_central",
            "silhouette_connect",
            "silhouette_link",
            "silhouette_lite",
            "silhouette_lite_plus",
            "silhouette_mobile",
            "integration_engine",
        };
    }
}
