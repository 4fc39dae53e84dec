namespace Silhouette.Shared.Security
{
    /// <summary>
    /// Helper that define scopes we can have for our principal/identity.
    /// </summary>
    public static class SilhouetteScopes
    {
        /// <summary>
        /// Each scope is matched exactly against the scope claims by HasScope.
        /// </summary>
        public const string Api = "api";
        public const string Integration = "integration_api";
        public const string Sync = "sync";
        public const string SendEmail = "send_email";
    }
}
