/*
 * Builds connection details from machine settings, setting the proxy only when it is enabled.
 * Malformed URLs throw UriFormatException.
 */
using System;
using Silhouette.Connect.Configuration;

namespace Silhouette.Connect.Sync
{
    public class SyncConnectionDetailsProvider : ISyncConnectionDetailsProvider
    {
        public SyncConnectionDetails GetSyncConnectionDetails()
        {
            var machineSettings = MachineSettings.Instance;
            var proxyUrl = machineSettings.ProxyEnabled ? new Uri(machineSettings.ProxyUrl) : null;
            return new SyncConnectionDetails(new Uri(machineSettings.SyncUrl), proxyUrl);
        }
    }
}
