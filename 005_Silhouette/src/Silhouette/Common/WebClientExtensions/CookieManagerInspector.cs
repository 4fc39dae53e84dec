/*
 * Captures an authentication cookie and a session cookie from the Set-Cookie header of successful
 * WCF replies and exposes them as a new cookie container on request. The cookies are parsed
 * against the URI given at construction, and each stored cookie is kept until a later reply brings
 * a replacement.
 */
namespace Silhouette.Common.WebClientExtensions
{
    using System;
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;

    using log4net;

    /// <summary>
    /// Inspector responsible for managing cookies within WCF.
    /// </summary>
    public class CookieManagerInspector : IClientMessageInspector
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CookieManagerInspector));

        private readonly Uri uri;

        private Cookie authCookie;

        private Cookie sessionCookie;

        public CookieContainer Cookies
        {
            get
            {
                // Each read builds a fresh container holding copies of whichever of the two
                // cookies have been captured, so changes to it do not affect the stored cookies.
                var cookieContainer = new CookieContainer(2);
                if (this.authCookie != null)
                {
                    cookieContainer.Add(this.authCookie);
                }
                else
                {
                    Log.Warn("Returning cookie collection with no auth cookie.");
                }

                if (this.sessionCookie != null)
                {
                    cookieContainer.Add(this.sessionCookie);
                }
                else
                {
                    Log.Warn("Returning cookie collection with no session cookie.");
                }

                return cookieContainer;
            }
        }

        public CookieManagerInspector(Uri uri)
        {
            this.uri = uri;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            var httpHeader = reply.Properties[HttpResponseMessageProperty.Name] as HttpResponseMessageProperty;
            // Replies with any status other than 200 OK leave the stored cookies untouched.
            if (httpHeader != null && httpHeader.StatusCode == HttpStatusCode.OK)
            {
                var setCookie = httpHeader.Headers[HttpResponseHeader.SetCookie];
                if (!string.IsNullOrEmpty(setCookie))
                {
                    var cookies = new CookieContainer();
                    // Parsing against the constructor's URI fills in the default domain and path;
                    // a header that is not valid for that URI makes SetCookies throw a
                    // CookieException.
                    cookies.SetCookies(this.uri, setCookie);
                    var cookieCollection = cookies.GetCookies(uri);
                    // A cookie missing from this reply keeps the value captured earlier.
                    this.authCookie = cookieCollection[".GALTETEC_AUTHENTICATION"] ?? this.authCookie;
                    this.sessionCookie = cookieCollection["ASP.NET_SessionId"] ?? this.sessionCookie;
                }
            }
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // No cookies are added to outgoing requests, and no correlation state is needed.
            return null;
        }
    }
}
