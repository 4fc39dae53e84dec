/*
 * Picks the newest M2 camera patch for a base version. It returns null for a missing base version,
 * or when no camera versions are stored at all.
 */
using System.Linq;
using Silhouette.Common;
using Silhouette.M2.Api.Dtos;

namespace Silhouette.M2.Api.CameraUpgrade
{
    public class CameraUpgradeManager : ICameraUpgradeManager
    {
        public CameraUpgradeManager(IM2APIPersistence persistence)
        {
            this.persistence = persistence;
        }

        private readonly IM2APIPersistence persistence;

        public SoftwareVersionDto GetLatestM2Patch(string baseVersion)
        {
            if (string.IsNullOrEmpty(baseVersion))
            {
                return null;
            }

            var softwareVersionDto = persistence.SelectLatest(DeviceType.M2Camera, baseVersion);

            // When versions exist but none match this base, the result is a placeholder whose
            // Version and CabName are "Not found". PingController checks for that text.
            if (softwareVersionDto == null)
            {
                var allVersions = persistence.Select(DeviceType.M2Camera);
                // An empty store leaves the result null.
                if (allVersions.Any())
                {
                    softwareVersionDto = new SoftwareVersionDto
                    {
                        DeviceType = DeviceType.M2Camera,
                        CabName = "Not found",
                        Version = "Not found",
                    };
                }
            }

            return softwareVersionDto;
        }
    }
}
