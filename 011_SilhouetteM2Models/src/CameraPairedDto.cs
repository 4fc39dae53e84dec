/*
 * Carries camera pairing data as settable properties. One type describes a paired camera and its
 * allocated IP. The other links a browser connection id and a Star connection id to a camera
 * serial and its DHCP address.
 */
namespace Silhouette.M2.Models
{
    public class CameraPairedDto
    {
        public string? CameraSerial { get; set; }
        public string? CameraModel { get; set; }
        public string? CameraRevision { get; set; }
        public string? AllocatedIp { get; set; }
    }

    namespace SignalR
    {
        public class CameraPairingCompleteDto
        {
            public string? BrowserConnectionId { get; set; }
            public string? StarConnectionId { get; set; }
            public string? CameraSerial { get; set; }
            public string? AllocatedDhcpIpAddress { get; set; }
        }
    }
}
