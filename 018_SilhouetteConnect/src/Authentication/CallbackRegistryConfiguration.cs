namespace Silhouette.Connect.Authentication
{
    using System.Reflection;
    using Microsoft.Win32;

    /// <summary>
    /// Registers the "SilhouetteConnect:" address scheme for the current user, so that the system browser hands the
    /// OIDC redirect (SilhouetteConnect://oauthredirect?...) to this program as its one command line argument.
    /// </summary>
    public static class CallbackRegistryConfiguration
    {
        public const string Scheme = "SilhouetteConnect";

        public static void Configure()
        {
            string executablePath = Assembly.GetExecutingAssembly().Location;

            using (RegistryKey schemeKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + Scheme))
            {
                schemeKey.SetValue(string.Empty, "URL:" + Scheme);
                schemeKey.SetValue("URL Protocol", string.Empty);

                using (RegistryKey commandKey = schemeKey.CreateSubKey(@"shell\open\command"))
                {
                    commandKey.SetValue(string.Empty, $"\"{executablePath}\" \"%1\"");
                }
            }
        }
    }
}
