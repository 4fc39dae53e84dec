/*
 * Joins URLs and builds the host's fully qualified domain name, using only framework networking
 * calls and holding no state.
 */
namespace Silhouette.Common
{
    using System;
    using System.Net;
    using System.Net.NetworkInformation;

    public static class HttpUtil
    {
        public static string JoinUrl(string baseUrl, string relativePart)
        {
            baseUrl = StringUtil.Trim(baseUrl);
            relativePart = StringUtil.Trim(relativePart);

            if (baseUrl.Length > 0 && baseUrl[baseUrl.Length - 1] != '/')
            {
                baseUrl += "/";
            }

            if (baseUrl.Length == 0)
            {
                return relativePart;
            }

            return new Uri(new Uri(baseUrl), relativePart).AbsoluteUri;
        }

        public static string GetFQDN()
        {
            var domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            var hostName = Dns.GetHostName();
            var fqdn = string.Empty;

            // An empty domain name is contained in every host name, so a machine with no domain
            // gets its bare host name.
            if (!hostName.Contains(domainName))
            {
                fqdn = hostName + "." + domainName;
            }
            else
            {
                fqdn = hostName;
            }

            return fqdn;
        }
    }
}
