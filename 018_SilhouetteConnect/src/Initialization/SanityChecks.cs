/*
 * Runs the startup sanity checks in order and returns the first failure found. The current Windows
 * identity must be authenticated. Then the common and the user program data folders must each
 * allow a file to be written, overwritten, read back and deleted. A folder that does not exist
 * passes the check.
 */
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Properties;
using System;
using System.IO;
using System.Security.Principal;

namespace Silhouette.Connect.Initialization
{
    public partial class SanityChecks : ISanityChecks
    {
        public SanityCheckResult Run()
        {
            if (!WindowsUserIsAuthenticated())
            {
                return SanityCheckResult.WindowsUserIsNotAuthenticated;
            }

            if (!DataDirectoryHasRequiredRights(DirectoryManager.CommonProgramDataFolder))
            {
                return SanityCheckResult.InvalidProgramDataDirectoryPermissions;
            }

            if (!DataDirectoryHasRequiredRights(DirectoryManager.UserProgramDataFolder))
            {
                return SanityCheckResult.InvalidProgramDataDirectoryPermissions;
            }

            return SanityCheckResult.Ok;
        }

        private static bool WindowsUserIsAuthenticated()
        {
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();

            return windowsIdentity.IsAuthenticated;
        }

        /// <summary>
        /// Writes "Create" and then "Update" to the same test file, so both creating and
        /// overwriting are exercised. Reading back anything other than "Update" fails the check.
        /// Any exception is logged and also fails it. Returns true when the directory does not
        /// exist.
        /// </summary>
        private static bool DataDirectoryHasRequiredRights(string directory)
        {
            if (Directory.Exists(directory))
            {
                try
                {
                    string filePermissionTestFile = Path.Combine(directory, "FilePermissionTestFile");
                    File.WriteAllText(filePermissionTestFile, "Create");
                    File.WriteAllText(filePermissionTestFile, "Update");

                    if (File.ReadAllText(filePermissionTestFile) != "Update")
                    {
                        return false;
                    }

                    File.Delete(filePermissionTestFile);
                }
                catch (Exception ex)
                {
                    Log.Error("Invalid file permissions to data folder", ex);
                    return false;
                }
            }

            return true;
        }
    }
}
