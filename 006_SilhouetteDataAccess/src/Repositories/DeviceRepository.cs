using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// For accessing the database
    /// </summary>
    public class DeviceRepository : IDeviceRepository
    {
        /// <summary>
        /// Retrieves all device records in the database.
        /// </summary>
        /// <param name="includeDeleted">If true, historic deleted records are included in the results.</param>
        /// <returns>An ordered list of the devices.</returns>
        public IReadOnlyList<Device> Get(bool includeDeleted = false)
        {
            // Each row is loaded through Device.Load, so a row that loads as null would appear as
            // a null entry in the array.
            return Database.Instance.Device.select(includeDeleted).Select(Device.Load).ToArray();
        }

        /// <summary>
        /// Retrieves the designated connect device if present.
        /// </summary>
        /// <returns>The connect device if present; otherwise, null.</returns>
        /// <exception cref="InvalidOperationException">Thrown if more than one device record exists.</exception>
        public Device GetConnectDevice()
        {
            // Deleted devices are excluded here, so a deleted historic record never counts towards
            // the single-device rule.
            var results = Get();
            if (results.Count > 1)
            {
                throw new InvalidOperationException("Expected single device record. Found multiple.");
            }

            // Count is 0 or 1 at this point, so SingleOrDefault returns null when no device exists
            // and cannot throw.
            return results.SingleOrDefault();
        }

        /// <summary>
        /// Will save a device record in the database with the given id.
        /// </summary>
        /// <param name="id">The Id of the device.</param>
        /// <param name="deviceString">The device identifier that will be associated with the IPID.</param>
        public Device Save(Guid id, string deviceString)
        {
            // Values longer than 150 characters are cut to their first 150, so a 200-character
            // string keeps characters 0 to 149 without raising an error.
            if (deviceString.Length > 150)
            {
                deviceString = deviceString.Substring(0, 150);
            }

            // An existing id updates that row in place; any other id creates a new record under
            // the caller's id.
            var device = Device.Load(id);
            if (device == null)
            {
                device = Device.CreateNew(deviceString, id);
            }
            else
            {
                device.Row.deviceId = deviceString;
            }

            device.Save();

            return device;
        }
    }
}
