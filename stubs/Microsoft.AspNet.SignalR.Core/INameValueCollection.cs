// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): the request's query string.
namespace Microsoft.AspNet.SignalR
{
    public interface INameValueCollection
    {
        string this[string key] { get; }

        string Get(string key);
    }
}
