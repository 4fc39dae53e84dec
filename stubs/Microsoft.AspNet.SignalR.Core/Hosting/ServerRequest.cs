// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): a SignalR request read from the OWIN 1.0
// environment dictionary (owin.RequestQueryString, owin.RequestBody, server.User, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR.Hosting
{
    public class ServerRequest : IRequest, INameValueCollection
    {
        private readonly Dictionary<string, string> query;
        private Dictionary<string, string> form;

        public ServerRequest(IDictionary<string, object> environment)
        {
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
            query = Parse(Get<string>("owin.RequestQueryString"));
        }

        public IDictionary<string, object> Environment { get; }

        public INameValueCollection QueryString => this;

        public IPrincipal User => Get<IPrincipal>("server.User");

        public string Method => Get<string>("owin.RequestMethod") ?? "GET";

        public string Path => Get<string>("owin.RequestPath") ?? string.Empty;

        public string PathBase => Get<string>("owin.RequestPathBase") ?? string.Empty;

        public CancellationToken CallCancelled => Environment.TryGetValue("owin.CallCancelled", out var token) && token is CancellationToken ct ? ct : CancellationToken.None;

        public string this[string key] => Get(key);

        public string Get(string key)
        {
            return key != null && query.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>The url-encoded form body of a POST (read once).</summary>
        public async Task<string> ReadForm(string key)
        {
            if (form == null)
            {
                var text = string.Empty;
                if (Environment.TryGetValue("owin.RequestBody", out var body) && body is Stream stream)
                {
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        text = await reader.ReadToEndAsync().ConfigureAwait(false);
                    }
                }

                form = Parse(text);
            }

            return form.TryGetValue(key, out var value) ? value : null;
        }

        private T Get<T>(string key) where T : class
        {
            return Environment.TryGetValue(key, out var value) ? value as T : null;
        }

        private static Dictionary<string, string> Parse(string text)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(text))
            {
                return values;
            }

            foreach (var pair in text.TrimStart('?').Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }

                var index = pair.IndexOf('=');
                var name = Decode(index < 0 ? pair : pair.Substring(0, index));
                var value = index < 0 ? string.Empty : Decode(pair.Substring(index + 1));
                // A repeated name keeps its first value here; the OWIN query collection joins
                // repeated values with commas.
                if (!values.ContainsKey(name))
                {
                    values[name] = value;
                }
            }

            return values;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
