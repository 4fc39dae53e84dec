// Stand-in for Microsoft.Owin (package not served): reads and writes the OWIN 1.0 response keys
// (owin.ResponseStatusCode, owin.ResponseReasonPhrase, owin.ResponseHeaders, owin.ResponseBody).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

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

        public T Get<T>(string key)
        {
            // A value of another type gives default here, where Microsoft.Owin's cast throws.
            return Environment.TryGetValue(key, out var value) && value is T t ? t : default(T);
        }

        public IOwinResponse Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }
}
