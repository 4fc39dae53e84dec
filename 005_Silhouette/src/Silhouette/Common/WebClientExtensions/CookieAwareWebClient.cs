/*
 * A WebClient that gives every HTTP request it creates one shared cookie container, so cookies set
 * by earlier responses are sent on later requests.
 */
namespace Silhouette.Common.WebClientExtensions
{
    using System;
    using System.ComponentModel;
    using System.Net;

    [DesignerCategory("")]
    public class CookieAwareWebClient : WebClient
    {
        public CookieAwareWebClient() : this(null) { }

        public CookieAwareWebClient(CookieContainer cookies)
        {
            this.cookies = cookies ?? new CookieContainer();
        }

        protected CookieContainer Cookies => this.cookies;

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            // Requests for non-HTTP addresses are returned without a cookie container.
            if (request is HttpWebRequest httpRequest)
            {
                httpRequest.CookieContainer = this.Cookies;
            }

            return request;
        }

        private readonly CookieContainer cookies;
    }
}
