// Stand-in for Microsoft.Owin (package not served): typed access to the request keys of the OWIN environment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Threading;

namespace Microsoft.Owin
{
    public interface IOwinRequest
    {
        IDictionary<string, object> Environment { get; }
        IOwinContext Context { get; }
        string Method { get; set; }
        string Scheme { get; set; }
        bool IsSecure { get; }
        string Host { get; set; }
        PathString PathBase { get; set; }
        PathString Path { get; set; }
        QueryString QueryString { get; set; }
        Uri Uri { get; }
        IHeaderDictionary Headers { get; }
        RequestCookieCollection Cookies { get; }
        string ContentType { get; set; }
        Stream Body { get; set; }
        CancellationToken CallCancelled { get; set; }
        IPrincipal User { get; set; }
        T Get<T>(string key);
        IOwinRequest Set<T>(string key, T value);
    }
}
