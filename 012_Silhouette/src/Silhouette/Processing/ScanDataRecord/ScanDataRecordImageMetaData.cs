/*
 * Immutable metadata that ScanDataRecordImage stores as JSON next to its JPEG. Json.NET fills it
 * through the constructor by matching JSON property names to parameter names, so renaming a
 * parameter stops existing records from reading back.
 */
using System;
using Newtonsoft.Json;

namespace Silhouette.Processing.ScanDataRecord
{
    public sealed class ScanDataRecordImageMetaData
    {
        #region Constructors

        [JsonConstructor]
        public ScanDataRecordImageMetaData(Guid id, DateTime creationDate, string softwareVersion, string deviceId)
        {
            Id = id;
            CreationDate = creationDate;
            SoftwareVersion = softwareVersion;
            DeviceId = deviceId;
        }

        #endregion

        #region Properties

        public Guid Id { get; }

        public DateTime CreationDate { get; }

        public string SoftwareVersion { get; }

        public string DeviceId { get; }

        #endregion
    }
}
