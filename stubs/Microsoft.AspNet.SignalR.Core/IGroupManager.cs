// Stand-in for Microsoft.AspNet.SignalR.Core (SignalR 2 server): adds connections to a hub's groups.
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR
{
    public interface IGroupManager
    {
        Task Add(string connectionId, string groupName);

        Task Remove(string connectionId, string groupName);
    }
}
