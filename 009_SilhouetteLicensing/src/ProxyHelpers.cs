using System;
using System.Net;
using System.Web.Services.Protocols;

namespace Silhouette.Licensing
{
	/// <summary>
	/// Points a web service client at a proxy server.
	/// </summary>
	internal static class ProxyHelpers
	{
		/// <summary>
		/// A blank proxy URL leaves the client on the system's default proxy. Otherwise the client
		/// goes through the given proxy, signing in to it with the current user's credentials.
		/// </summary>
		public static void SetProxy(HttpWebClientProtocol client, string proxyUrl)
		{
			if (string.IsNullOrWhiteSpace(proxyUrl))
			{
				return;
			}

			client.Proxy = new WebProxy(new Uri(proxyUrl)) { UseDefaultCredentials = true };
		}
	}
}
