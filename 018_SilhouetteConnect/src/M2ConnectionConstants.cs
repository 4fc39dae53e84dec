/*
 * Fixes the local HTTP address on port 9874: the listener binds on any host name, while the client
 * URLs all point at localhost.
 */
namespace Silhouette.Connect
{
    public class M2ConnectionConstants
    {
        public const string Protocol = "http";
        public const int Port = 9874;
        public static readonly string OwinListenerEndpoint = $"{Protocol}://*:{Port}";
        public static readonly string SilhouetteWebUrl = $"{Protocol}://localhost:{Port}";
        public static readonly string AboutUrl = $"{Protocol}://localhost:{Port}/about";
        public static readonly string SignalRUrl = $"{Protocol}://localhost:{Port}/signalr";
    }
}
