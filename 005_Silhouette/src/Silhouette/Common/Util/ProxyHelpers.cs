namespace Silhouette.Common.Util
{
    using System.Net;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Applies the proxy a setting names to web service clients.
    /// </summary>
    public static class ProxyHelpers
    {
        /// <summary>
        /// Sends the client's calls through the proxy at <paramref name="proxyUrl"/>, with the user's credentials, bypassing it for
        /// local addresses. A blank address leaves the client on the system's proxy settings.
        /// </summary>
        public static void SetProxy(HttpWebClientProtocol client, string proxyUrl)
        {
            if (string.IsNullOrWhiteSpace(proxyUrl))
            {
                return;
            }

            client.Proxy = new WebProxy(proxyUrl, true)
            {
                UseDefaultCredentials = true,
            };
        }
    }
}
