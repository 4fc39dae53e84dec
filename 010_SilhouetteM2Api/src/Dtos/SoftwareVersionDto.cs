/*
 * Installed software package record. FileHash becomes the ping checksum, and CabName leads to the
 * firmware file path.
 */
using System;
using Silhouette.Common;

namespace Silhouette.M2.Api.Dtos
{
    public class SoftwareVersionDto
    {
        public DateTime Installed { get; set; }
        
        public DeviceType DeviceType { get; set; }

        public string Version { get; set; }

        public string CabName { get; set; }

        public string FileHash { get; set; }
    }
}
