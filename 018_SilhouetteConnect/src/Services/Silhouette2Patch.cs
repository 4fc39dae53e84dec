/*
 * Wraps a .patch file name and the M2PatchVersion parsed from that name without its extension. It
 * maps the patch to a SoftwareVersionDto for the SG30 device type, hashing the matching file in
 * the cab install directory.
 */
using System;
using System.IO;
using Silhouette.Common.M2;
using Silhouette.Common;
using Silhouette.Connect.Configuration;
using Silhouette.M2.Api.Dtos;
using Silhouette.Shared.Util;

namespace Silhouette.Connect.Services
{
    public class Silhouette2Patch
    {
        public Silhouette2Patch(string filename)
        {
            // Any directory part is dropped, so the version below is parsed from the bare name
            // only.
            this.Filename = Path.GetFileName(filename);
            this.Version = new M2PatchVersion(Path.GetFileNameWithoutExtension(this.Filename));
        }

        public M2PatchVersion Version { get; }

        public string Filename { get; }

        public static SoftwareVersionDto MapToSoftwareVersionDto(Silhouette2Patch patch)
        {
            try
            {
                var dm = new DirectoryManager(null,DirectoryManagerMode.MachineSettingsValue);
                return new SoftwareVersionDto
                {
                    CabName = patch.Filename,
                    DeviceType = DeviceType.Silhouette2EvolutionsSG30,
                    Version = patch.Version.Version,
                    Installed = patch.Version.PatchDate,
                    FileHash = Star2Util.CalculateMd5HashOfFileContents(dm.GetCabInstallPath(patch.Filename))
                };
            }
            catch (Exception exception)
            {
                // Any failure while building the DTO, including hashing the file, is logged and
                // turns into a null result, so callers must handle null.
                Log.Error("Error loading SilhouetteStar2 patch file", exception);
                return null;
            }
            
        }
    }
}
