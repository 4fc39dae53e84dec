// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): the HTTP request a hub call came with.
using System.Security.Principal;

namespace Microsoft.AspNet.SignalR
{
    public interface IRequest
    {
        INameValueCollection QueryString { get; }

        IPrincipal User { get; }
    }
}
