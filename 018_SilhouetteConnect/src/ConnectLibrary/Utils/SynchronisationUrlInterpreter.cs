namespace Silhouette.ConnectLibrary.Utils
{
    using System;

    /// <summary>
    /// Turns the server address a user types into the address of the sync service on that server.
    /// </summary>
    public static class SynchronisationUrlInterpreter
    {
        public const string ServiceViewPath = "ServiceView.asmx";

        /// <summary>
        /// Surrounding white space is removed, an address without a scheme gets https, and the sync service path is
        /// added when missing; for example "central.example/silhouette/" gives
        /// "https://central.example/silhouette/ServiceView.asmx". Empty input is returned as it is.
        /// </summary>
        public static string GetSynchronisationUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return url;
            }

            var result = url.Trim();

            if (result.IndexOf("://", StringComparison.Ordinal) < 0)
            {
                result = "https://" + result;
            }

            if (!result.TrimEnd('/').EndsWith("/" + ServiceViewPath, StringComparison.OrdinalIgnoreCase))
            {
                result = result.TrimEnd('/') + "/" + ServiceViewPath;
            }

            return result;
        }
    }
}
