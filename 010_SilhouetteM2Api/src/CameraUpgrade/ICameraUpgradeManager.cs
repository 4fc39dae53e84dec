/*
 * Lookup of the latest M2 patch for a camera base version, used by both the upgrade and ping
 * controllers.
 */
using Silhouette.M2.Api.Dtos;

namespace Silhouette.M2.Api.CameraUpgrade
{
    public interface ICameraUpgradeManager
    {
        SoftwareVersionDto GetLatestM2Patch(string baseVersion);
    }
}
