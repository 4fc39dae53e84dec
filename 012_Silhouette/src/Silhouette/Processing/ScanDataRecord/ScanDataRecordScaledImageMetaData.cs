/*
 * Id, creation date and software version of a ScanDataRecordScaledImage, written as its JSON block
 * and restored by Json.NET through the constructor by matching parameter names. It carries no
 * device id.
 */
using System;
using Newtonsoft.Json;

namespace Silhouette.Processing.ScanDataRecord
{
    public sealed class ScanDataRecordScaledImageMetaData
    {
        #region Constructors

        [JsonConstructor]
        public ScanDataRecordScaledImageMetaData(Guid id, DateTime creationDate, string softwareVersion)
        {
            Id = id;
            CreationDate = creationDate;
            SoftwareVersion = softwareVersion;
        }

        #endregion

        #region Properties

        public Guid Id { get; }

        public DateTime CreationDate { get; }

        public string SoftwareVersion { get; }

        #endregion
    }
}
