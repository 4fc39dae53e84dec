// Stand-in for Microsoft.Owin (package not served): wraps an OWIN environment dictionary.
using System;
using System.Collections.Generic;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
    public class OwinContext : IOwinContext
    {
        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
            Request = new OwinRequest(environment);
            Response = new OwinResponse(environment);
        }

        public IOwinRequest Request { get; }

        public IOwinResponse Response { get; }

        public IAuthenticationManager Authentication => new AuthenticationManager(this);

        public IDictionary<string, object> Environment { get; }

        public T Get<T>(string key)
        {
            // A value of another type gives default here, where Microsoft.Owin's cast throws.
            return Environment.TryGetValue(key, out var value) && value is T t ? t : default(T);
        }

        public IOwinContext Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }
}
