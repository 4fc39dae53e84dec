/*
 * Holds a camera's connection flag, base and patch version strings, and serial number.
 */
namespace Silhouette.M2.Models
{
    public class CameraInfoModel
    {
        public bool IsConnect { get; set; }
        public string? BaseVersion { get; set; }
        public string? PatchVersion { get; set; }
        public string? SerialNo { get; set; }
    }
}
