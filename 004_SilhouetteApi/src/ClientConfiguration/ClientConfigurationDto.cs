namespace Silhouette.Api.ClientConfiguration
{
    public class ClientConfigurationDto
    {
        /// <summary>
        /// Used to configure the OpenID Connect authentication middleware for user authentication.
        /// </summary>
        public string OpenIdConnectAuthority { get; set; }

        /// <summary>
        /// Supported and deprecated versions are separate lists, and nothing here keeps them
        /// disjoint.
        /// </summary>
        public string[] ApiSupportedVersions { get; set; }

        public string[] ApiDeprecatedVersions { get; set; }
    }
}
