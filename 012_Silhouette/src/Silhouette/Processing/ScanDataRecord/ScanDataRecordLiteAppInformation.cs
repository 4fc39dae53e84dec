/*
 * Version and identity strings of the capturing app, stored in the JSON of a ScanDataRecordLite.
 * UniqueId supplies the record's DeviceId, and a null SoftwareVersion appears there as an empty
 * string.
 */
using Newtonsoft.Json;

namespace Silhouette.Processing.ScanDataRecord
{
    public class ScanDataRecordLiteAppInformation
    {
        [JsonConstructor]
        public ScanDataRecordLiteAppInformation(string hardwareVersion, string softwareVersion, string appVersion, string uniqueId)
        {
            HardwareVersion = hardwareVersion;
            SoftwareVersion = softwareVersion;
            AppVersion = appVersion;
            UniqueId = uniqueId;
        }
        
        public string HardwareVersion { get; }

        public string SoftwareVersion { get; }
        
        public string AppVersion { get; }
        
        public string UniqueId { get; }
    }
}
