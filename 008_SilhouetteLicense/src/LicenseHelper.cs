/*
 * Replaces a license file on disk and reports identifiers of the current machine. UpdateLicense
 * swaps the new file into place and keeps the old one as a .bak copy until the swap is done. The
 * device helpers pass straight through to Utilities, and DeviceId and GenerateMachineDetails
 * combine those values into one string.
 */
using System.Text;

namespace Silhouette.License
{
    public static class LicenseHelper
    {
        /// <summary>
        /// Moves newLicenseFilename into place, so the new file no longer exists at its old path
        /// afterwards. File.Move throws if the destination already exists, which is why the current
        /// file is moved aside first.
        /// </summary>
        public static void UpdateLicense(string targetFilename, string newLicenseFilename)
        {
            var backupFilename = targetFilename + ".bak";

            try
            {
                if (System.IO.File.Exists(targetFilename))
                {
                    System.IO.File.Move(targetFilename, backupFilename);
                }

                // If this move throws, the finally block below moves the backup back, leaving the
                // original license in place.
                System.IO.File.Move(newLicenseFilename, targetFilename);

                // Deleting the backup marks success; the finally block then finds no backup and
                // does nothing.
                System.IO.File.Delete(backupFilename);
            }
            finally
            {
                // A backup still present here means an earlier step threw before the delete.
                if (System.IO.File.Exists(backupFilename))
                {
                    System.IO.File.Move(backupFilename, targetFilename);
                }
            }
        }
        
        /// <summary>
        /// Gets an ID which uniquely identifies this device.</summary>
        /// <returns>
        /// An ID which uniquely identifies this device.  The ID is a concatentation
        /// of the mac address, processor id and volume serial number with each 
        /// separated with a comma - e.g., "{mac address},{processor id},{volume serial number}".</returns>
        public static string DeviceId
        {
            get
            {
                var deviceId = string.Format("{0},{1},{2}", Utilities.GetMacAddress(), Utilities.GetProcessorId(), Utilities.GetVolumeSerialNumber());
                return deviceId;
            }
        }

        public static string GetHardDriveSerialNumber()
        {
            return Utilities.GetVolumeSerialNumber();
        }

        public static string GetProcessorId()
        {
            return Utilities.GetProcessorId();
        }

        public static string GetMacAddress()
        {
            return Utilities.GetMacAddress();
        }

        public static string GetComputerName()
        {
            return Utilities.GetComputerName();
        }

        /// <summary>
        /// Builds a multi-line report with one labelled line per value, each ending with the
        /// platform line break.
        /// </summary>
        public static string GenerateMachineDetails()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Computer Details");
            builder.Append("MAC Address: ").AppendLine(GetMacAddress());
            builder.Append("Processor ID: ").AppendLine(GetProcessorId());
            builder.Append("Hard Drive Serial Number: ").AppendLine(GetHardDriveSerialNumber());
            builder.Append("Computer Name: ").AppendLine(GetComputerName());
            return builder.ToString();
        }
    }
}
