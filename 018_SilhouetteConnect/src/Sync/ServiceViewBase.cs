/*
 * Base for sync service views. It wraps a ServiceView built from the service and proxy URLs, and
 * resolves relative URLs against the directory that holds the service URL.
 */
using System;

namespace Silhouette.Connect.Sync
{
    public abstract class ServiceViewBase
    {
        public ServiceViewBase(string serviceUrl, string proxyUrl)
        {
            ProxyUrl = proxyUrl;
            Service = new Silhouette.Synchronisation.ServiceView(serviceUrl, proxyUrl);
        }

        protected Silhouette.Synchronisation.ServiceView Service { get; }

        protected string ProxyUrl { get; }

        protected Uri GetBaseUri()
        {
            return new Uri(new Uri(Service.Url), ".");
        }
        
        protected string MakeAbsoluteUrlFromSyncServerUrl(string potentiallyRelativeUrl)
        {
            return new Uri(GetBaseUri(), potentiallyRelativeUrl).AbsoluteUri;
        }
    }
}
