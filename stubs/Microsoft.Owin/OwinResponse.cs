// Stand-in for Microsoft.Owin (package not served): reads and writes the OWIN 1.0 response keys
// (owin.ResponseStatusCode, owin.ResponseReasonPhrase, owin.ResponseHeaders, owin.ResponseBody,
// server.OnSendingHeaders).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    public class OwinResponse : IOwinResponse
    {
        public OwinResponse(IDictionary<string, object> environment)
        {
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
        }

        public IDictionary<string, object> Environment { get; }

        public IOwinContext Context => new OwinContext(Environment);

        /// <summary>200 until set (the OWIN default).</summary>
        public int StatusCode
        {
            get => Environment.TryGetValue("owin.ResponseStatusCode", out var value) && value is int code ? code : 200;
            set => Set("owin.ResponseStatusCode", value);
        }

        public string ReasonPhrase
        {
            get => Get<string>("owin.ResponseReasonPhrase");
            set => Set("owin.ResponseReasonPhrase", value);
        }

        public string Protocol
        {
            get => Get<string>("owin.ResponseProtocol");
            set => Set("owin.ResponseProtocol", value);
        }

        public IHeaderDictionary Headers
        {
            get
            {
                var headers = Get<IDictionary<string, string[]>>("owin.ResponseHeaders");
                if (headers == null) Set("owin.ResponseHeaders", headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase));
                return new HeaderDictionary(headers);
            }
        }

        public Stream Body
        {
            get => Get<Stream>("owin.ResponseBody");
            set => Set("owin.ResponseBody", value);
        }

        public string ContentType
        {
            get => Headers["Content-Type"];
            set => Headers["Content-Type"] = value;
        }

        public long? ContentLength
        {
            get => long.TryParse(Headers["Content-Length"], NumberStyles.None, CultureInfo.InvariantCulture, out var length) ? length : (long?)null;
            set => Headers["Content-Length"] = value?.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Registers a callback the server runs just before it sends the status and headers.</summary>
        public void OnSendingHeaders(Action<object> callback, object state)
        {
            var register = Get<Action<Action<object>, object>>("server.OnSendingHeaders");
            if (register == null) throw new NotSupportedException("The host does not support server.OnSendingHeaders.");
            register(callback, state);
        }

        public void Redirect(string location)
        {
            StatusCode = 302;
            Headers.Set("Location", location);
        }

        public void Write(string text) => Write(Encoding.UTF8.GetBytes(text));

        public void Write(byte[] data) => Body.Write(data, 0, data.Length);

        public Task WriteAsync(string text) => WriteAsync(text, CancellationToken.None);

        public Task WriteAsync(string text, CancellationToken token) => WriteAsync(Encoding.UTF8.GetBytes(text), token);

        public Task WriteAsync(byte[] data) => WriteAsync(data, CancellationToken.None);

        public Task WriteAsync(byte[] data, CancellationToken token) => Body.WriteAsync(data, 0, data.Length, token);

        public T Get<T>(string key)
        {
            return Environment.TryGetValue(key, out var value) && value is T t ? t : default(T);
        }

        public IOwinResponse Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }
}
