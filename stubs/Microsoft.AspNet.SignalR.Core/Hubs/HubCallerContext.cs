// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): who called a hub (connection, request, user).
using System.Security.Principal;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class HubCallerContext
    {
        public HubCallerContext(IRequest request, string connectionId)
        {
            Request = request;
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }

        public IRequest Request { get; }

        public INameValueCollection QueryString => Request.QueryString;

        public IPrincipal User => Request.User;
    }
}
