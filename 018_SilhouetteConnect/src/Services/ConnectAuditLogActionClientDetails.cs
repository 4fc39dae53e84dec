/*
 * Fills in the device id on audit log actions from the device repository's Connect device.
 */
namespace Silhouette.Connect.Services
{
    using System;
    using Silhouette.DataAccess.Audit;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Repositories;

    public class ConnectAuditLogActionClientDetails : IAuditLogActionClientDetails
    {
        private readonly IDeviceRepository deviceRepository;

        public ConnectAuditLogActionClientDetails(IDeviceRepository deviceRepository)
        {
            this.deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
        }

        public void SetClientDetails(AuditLogAction auditAction)
        {
            // When no Connect device is found, DeviceId is set to null, overwriting any value
            // already there.
            auditAction.DeviceId = this.deviceRepository.GetConnectDevice()?.Id;
        }
    }
}
