// Stand-in for Microsoft.Owin (package not served): typed access to the response keys of the OWIN environment.
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Owin
{
    public interface IOwinResponse
    {
        IDictionary<string, object> Environment { get; }
        IOwinContext Context { get; }
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; set; }
        string ContentType { get; set; }
        long? ContentLength { get; set; }
        T Get<T>(string key);
        IOwinResponse Set<T>(string key, T value);
    }
}
