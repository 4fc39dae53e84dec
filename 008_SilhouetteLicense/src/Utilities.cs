using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace Silhouette.License
{
    /// <summary>
    /// Reads the hardware IDs a licence is bound to. Each getter returns null when the ID can't be
    /// read on this machine.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// Physical address of the first network interface that is up and not loopback, as 12 hex
        /// digits.
        /// </summary>
        public static string GetMacAddress()
        {
            try
            {
                var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up &&
                                         n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                         n.GetPhysicalAddress().GetAddressBytes().Length > 0);

                return networkInterface?.GetPhysicalAddress().ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The WMI processor ID on Windows; elsewhere the vendor, family, model and stepping from
        /// /proc/cpuinfo.
        /// </summary>
        public static string GetProcessorId()
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    return GetWmiValue("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");
                }

                var lines = File.ReadAllLines("/proc/cpuinfo");
                var values = new[] { "vendor_id", "cpu family", "model", "stepping" }
                    .Select(key => lines.Where(l => l.Split(':')[0].Trim() == key)
                                        .Select(l => l.Substring(l.IndexOf(':') + 1).Trim())
                                        .FirstOrDefault())
                    .ToArray();

                return values.All(v => v == null) ? null : string.Join("-", values);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The serial number of the system volume on Windows; elsewhere the machine ID written when
        /// the system was installed.
        /// </summary>
        public static string GetVolumeSerialNumber()
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    var systemDrive = Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\');
                    return GetWmiValue(string.Format("SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID = '{0}'", systemDrive), "VolumeSerialNumber");
                }

                return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetComputerName()
        {
            return Environment.MachineName;
        }

        private static string GetWmiValue(string query, string propertyName)
        {
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (var managementObject in searcher.Get())
                {
                    var value = managementObject[propertyName];
                    if (value != null)
                    {
                        return value.ToString().Trim();
                    }
                }
            }

            return null;
        }
    }
}
