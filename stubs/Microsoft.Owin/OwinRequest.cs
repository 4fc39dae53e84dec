// Stand-in for Microsoft.Owin (package not served): reads and writes the OWIN 1.0 request keys
// (owin.RequestMethod, owin.RequestPath, owin.RequestPathBase, owin.RequestQueryString,
// owin.RequestHeaders, owin.RequestBody, server.User, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    public class OwinRequest : IOwinRequest
    {
        private const string FormKey = "Microsoft.Owin.Form#collection";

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

        public IReadableStringCollection Query => new ReadableStringCollection(ReadableStringCollection.Parse(QueryString.Value));

        public Uri Uri
        {
            get
            {
                var host = Host;
                if (string.IsNullOrEmpty(host))
                {
                    host = (LocalIpAddress ?? "localhost") + (LocalPort.HasValue ? ":" + LocalPort : string.Empty);
                }
                return new Uri((Scheme ?? "http") + "://" + host + PathBase.ToUriComponent() + Path.ToUriComponent() + QueryString.ToUriComponent());
            }
        }

        public string Protocol
        {
            get => Get<string>("owin.RequestProtocol");
            set => Set("owin.RequestProtocol", value);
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

        public string Accept
        {
            get => Headers["Accept"];
            set => Headers["Accept"] = value;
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

        public string LocalIpAddress
        {
            get => Get<string>("server.LocalIpAddress");
            set => Set("server.LocalIpAddress", value);
        }

        public int? LocalPort
        {
            get => int.TryParse(Get<string>("server.LocalPort"), out var port) ? port : (int?)null;
            set => Set("server.LocalPort", value?.ToString());
        }

        public string RemoteIpAddress
        {
            get => Get<string>("server.RemoteIpAddress");
            set => Set("server.RemoteIpAddress", value);
        }

        public int? RemotePort
        {
            get => int.TryParse(Get<string>("server.RemotePort"), out var port) ? port : (int?)null;
            set => Set("server.RemotePort", value?.ToString());
        }

        public IPrincipal User
        {
            get => Get<IPrincipal>("server.User");
            set => Set("server.User", value);
        }

        /// <summary>Reads an application/x-www-form-urlencoded body once; later calls give the same values.</summary>
        public async Task<IFormCollection> ReadFormAsync()
        {
            var form = Get<IFormCollection>(FormKey);
            if (form == null)
            {
                string text;
                using (var reader = new StreamReader(Body ?? Stream.Null, Encoding.UTF8, true, 4096, leaveOpen: true))
                {
                    text = await reader.ReadToEndAsync().ConfigureAwait(false);
                }
                form = new FormCollection(ReadableStringCollection.Parse(text));
                Set(FormKey, form);
            }
            return form;
        }

        public T Get<T>(string key)
        {
            return Environment.TryGetValue(key, out var value) && value is T t ? t : default(T);
        }

        public IOwinRequest Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }
}
