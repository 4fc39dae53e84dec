/*
 * Plain row holder pairing a device id with a staff user id.
 */
using System;

namespace Silhouette.DataAccess.RowClasses
{
    public sealed class StaffDevice_rowData
    {
        public Guid DeviceId { get; set; }
        public Guid StaffUserId { get; set; }
    }
}
