using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Manages client camera network configurations.
    /// </summary>
    public interface ICameraNetworkRepository
    {
        /// <summary>
        /// Gets camera network configurations.
        /// </summary>
        /// <returns>Collection of network configurations.</returns>
        List<NetworkConfiguration> Get(int offset, int fetch);

        /// <summary>
        /// Gets a specific configuration based on its id. Will throw an exception if none found.
        /// </summary>
        /// <param name="id">Network configuration id.</param>
        /// <returns>Returns NetworkConfiguration if found.</returns>
        NetworkConfiguration Get(Guid id);

        /// <summary>
        /// Gets a specific configuration based on its name. Will throw an exception if none found.
        /// </summary>
        /// <param name="cameraNetworkName">Network configuration Cameranetwork name, either NewCameraNetwork or LegacyCameraNetwork</param>
        /// <returns>Returns NetworkConfiguration if found.</returns>
        NetworkConfiguration Get(string cameraNetworkName);

        /// <summary>
        /// Create a new network configuration.
        /// </summary>
        /// <param name="description">Network configuration's name / description.</param>
        /// <param name="type">Configuration type (<seealso cref="NetworkType"/>.</param>
        /// <param name="ssid">Network SSID.</param>
        /// <param name="key">Network password.</param>
        /// <returns>New network configuration</returns>
        NetworkConfiguration Create(string description, NetworkType type, string ssid, string key);

        /// <summary>
        /// Updates an existing network configuration.
        /// </summary>
        /// <param name="id">Id of configuration.</param>
        /// <param name="description">Network configuration's name / description.</param>
        /// <param name="type">Configuration type (<seealso cref="NetworkType"/>.</param>
        /// <param name="ssid">Network SSID.</param>
        /// <param name="key">Network password.</param>
        /// <returns>Updated network configuration</returns>
        NetworkConfiguration Update(Guid id, string description, NetworkType type, string ssid, string key);

        /// <summary>
        /// Delete a network configuration.
        /// </summary>
        /// <param name="id">Id of network configuration.</param>
        void Delete(Guid id);

        /// <summary>
        /// The total number of configurations, for use with the paged Get.
        /// </summary>
        int Count();
    }
}
