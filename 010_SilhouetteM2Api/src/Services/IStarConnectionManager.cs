/*
 * Receives star connect and disconnect events for a connection; StarDisconnected is asynchronous
 * and returns a Task.
 */
using Silhouette.M2.Api.SignalR;

namespace Silhouette.M2.Api.Services
{
    public interface IStarConnectionManager
    {
        void StarConnected(string connectionId, StarRequestDetails starDetails);

        System.Threading.Tasks.Task StarDisconnected(string connectionId, StarRequestDetails starDetails);
    }
}
