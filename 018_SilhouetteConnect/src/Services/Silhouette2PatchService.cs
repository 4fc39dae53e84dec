/*
 * Lists the .patch files in the cab install directory named by machine settings and parses each
 * name into a Silhouette2Patch, skipping names whose parse throws FormatException.
 * SelectLatestM2Patch keeps those with a given base version and returns the newest by patch date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Silhouette.Connect.Configuration;

namespace Silhouette.Connect.Services
{
    public class Silhouette2PatchService
    {
        public static Silhouette2Patch[] SelectM2Patches()
        {
            return SelectM2PatchesImpl().ToArray();
        }

        public static Silhouette2Patch SelectLatestM2Patch(string baseVersion)
        {
            // Base is compared ordinally, ignoring case. When two patches share the newest date,
            // the one first in directory listing order wins; null is returned when none match.
            return SelectM2PatchesImpl().Where(x => string.Compare(x.Version.Base, baseVersion, StringComparison.OrdinalIgnoreCase) == 0)
                                        .OrderByDescending(x => x.Version.PatchDate)
                                        .FirstOrDefault();
        }

        private static IEnumerable<Silhouette2Patch> SelectM2PatchesImpl()
        {
            var dm = new DirectoryManager(null, DirectoryManagerMode.MachineSettingsValue);
            if (!Directory.Exists(dm.CabInstallDirectory))
            {
                // A missing directory yields an empty result rather than an exception.
                return Array.Empty<Silhouette2Patch>();
            }

            return Directory.GetFiles(dm.CabInstallDirectory, "*.patch")
                            .Select(ParseVersion)
                            .Where(x => x != null);
        }

        private static Silhouette2Patch ParseVersion(string path)
        {
            try
            {
                return new Silhouette2Patch(path);
            }
            catch (FormatException)
            {
                Log.Warn("Error parsing m2 patch file. Name: '" + path + "'");
            }

            return null;
        }
    }
}
