// Stand-in for Microsoft.Owin (package not served): reads and writes the OWIN 1.0 request keys
// (owin.RequestMethod, owin.RequestPath, owin.RequestPathBase, owin.RequestQueryString,
// owin.RequestHeaders, owin.RequestBody, server.User, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Threading;

namespace Microsoft.Owin
{
    public class OwinRequest : IOwinRequest
    {
        public OwinRequest(IDictionary<string, object> environment)
        {
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
        }

        public IDictionary<string, object> Environment { get; }

        public IOwinContext Context => new OwinContext(Environment);

        public string Method
        {
            get => Get<string>("owin.RequestMethod");
            set => Set("owin.RequestMethod", value);
        }

        public string Scheme
        {
            get => Get<string>("owin.RequestScheme");
            set => Set("owin.RequestScheme", value);
        }

        public bool IsSecure => string.Equals(Scheme, "https", StringComparison.OrdinalIgnoreCase);

        public string Host
        {
            get => Headers["Host"];
            set => Headers["Host"] = value;
        }

        public PathString PathBase
        {
            get => new PathString(Get<string>("owin.RequestPathBase"));
            set => Set("owin.RequestPathBase", value.Value ?? string.Empty);
        }

        public PathString Path
        {
            get => new PathString(Get<string>("owin.RequestPath"));
            set => Set("owin.RequestPath", value.Value ?? string.Empty);
        }

        public QueryString QueryString
        {
            get => new QueryString(Get<string>("owin.RequestQueryString"));
            set => Set("owin.RequestQueryString", value.Value ?? string.Empty);
        }

        public Uri Uri
        {
            get
            {
                var host = Host;
                if (string.IsNullOrEmpty(host))
                {
                    var port = Get<string>("server.LocalPort");
                    host = (Get<string>("server.LocalIpAddress") ?? "localhost") + (string.IsNullOrEmpty(port) ? string.Empty : ":" + port);
                }
                return new Uri((Scheme ?? "http") + "://" + host + PathBase.ToUriComponent() + Path.ToUriComponent() + QueryString.ToUriComponent());
            }
        }

        public IHeaderDictionary Headers
        {
            get
            {
                var headers = Get<IDictionary<string, string[]>>("owin.RequestHeaders");
                if (headers == null) Set("owin.RequestHeaders", headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase));
                return new HeaderDictionary(headers);
            }
        }

        public RequestCookieCollection Cookies => RequestCookieCollection.Parse(Headers["Cookie"]);

        public string ContentType
        {
            get => Headers["Content-Type"];
            set => Headers["Content-Type"] = value;
        }

        public Stream Body
        {
            get => Get<Stream>("owin.RequestBody");
            set => Set("owin.RequestBody", value);
        }

        public CancellationToken CallCancelled
        {
            get => Get<CancellationToken>("owin.CallCancelled");
            set => Set("owin.CallCancelled", value);
        }

        public IPrincipal User
        {
            get => Get<IPrincipal>("server.User");
            set => Set("server.User", value);
        }

        public T Get<T>(string key)
        {
            // A value of another type gives default here, where Microsoft.Owin's cast throws.
            return Environment.TryGetValue(key, out var value) && value is T t ? t : default(T);
        }

        public IOwinRequest Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }
}
