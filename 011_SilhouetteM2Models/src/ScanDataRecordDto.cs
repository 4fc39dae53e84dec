/*
 * Describes a scan record: a Guid file name, scanner serial, staff user, optional patient and
 * creation date.
 */
namespace Silhouette.M2.Models
{
    using System;

    public class ScanDataRecordDto
    {
        public Guid FileName { get; set; }

        public string? ScannerSerialNo { get; set; }

        public Guid StaffUserId { get; set; }

        public Guid? PatientId { get; set; }

        public DateTime CreationDate { get; set; }
    }
}
