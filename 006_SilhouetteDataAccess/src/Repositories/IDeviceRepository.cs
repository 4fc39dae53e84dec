using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for devices registered with the installation; the Connect device has its
    /// own lookup.
    /// </summary>
    public interface IDeviceRepository
    {
        /// <summary>
        /// Returns all devices associated with the installation.
        /// </summary>
        IReadOnlyList<Device> Get(bool includeDeleted = false);
        
        /// <summary>
        /// Returns the Connect device entry
        /// </summary>
        Device GetConnectDevice();
        
        /// <summary>
        /// Saves device in database - creates if not existing
        /// </summary>
        Device Save(Guid id, string deviceString);
    }
}
