/*
 * Picks the help link: the configured Url when a help URL configuration exists and is enabled,
 * otherwise the built-in default.
 */
namespace Silhouette.Api.Admin.Configuration
{
    public static class HelpUrlConfigurationHelper
    {
        const string ManualLink = "https://support.example/manuals/silhouette/";
        public const string DefaultHelpUrl = ManualLink + "4.20.28.0";

        public static string GetHelpUrl(this HelpUrlConfiguration helpUrlConfig)
        {
            return helpUrlConfig?.Enabled == true ? helpUrlConfig.Url : DefaultHelpUrl;
        }
    }
}
