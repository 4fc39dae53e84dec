/*
 * Model number, OS version and name of the capturing device, kept in the JSON of a
 * ScanDataRecordLite and restored through the constructor by parameter name.
 */
using Newtonsoft.Json;

namespace Silhouette.Processing.ScanDataRecord
{
    public class ScanDataRecordLiteDeviceInformation
    {
        [JsonConstructor]
        public ScanDataRecordLiteDeviceInformation(string modelNumber, string iosVersion, string name)
        {
            ModelNumber = modelNumber;
            IosVersion = iosVersion;
            Name = name;
        }
        
        public string ModelNumber { get; }

        public string IosVersion { get; }
        
        public string Name { get; }
    }
}
