/*
 * Adapts the shared persistence layer for Connect by accepting only SilhouetteStar 2 in software
 * version queries and by taking the sync lock around image saving and staff loading. Patch data
 * comes from the static Silhouette2PatchService and is converted to DTOs with
 * Silhouette2Patch.MapToSoftwareVersionDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Silhouette.Api;
using Silhouette.Api.Admin;
using Silhouette.Api.Image;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.Connect.Sync;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.M2.Api.Dtos;
using Silhouette.Reports;
using Silhouette.Shared;

namespace Silhouette.Connect.Services
{
    public class ConnectSilhouette2ApiPersistence : Silhouette2ApiPersistence
    {
        private readonly ISyncLock syncLock;

        /// <summary>
        /// A null syncLock throws ArgumentNullException; the base constructor receives
        /// scannerSettingsService ahead of sdrService, an order that differs from these parameters.
        /// </summary>
        public ConnectSilhouette2ApiPersistence(
            ISyncLock syncLock,
            IPatientRepository patientRepository,
            ISdrService sdrService,
            IScannerSettingsService scannerSettingsService,
            IDirectoryManager directoryManager,
            IPatientDemographicService patientDemographicService)
            : base(patientRepository, scannerSettingsService, sdrService, directoryManager, patientDemographicService)
        {
            this.syncLock = syncLock ?? throw new ArgumentNullException(nameof(syncLock));
        }

        /// <summary>
        /// Any other device type throws NotSupportedException, and when no patch is found for
        /// baseVersion the result is null rather than an exception.
        /// </summary>
        public override SoftwareVersionDto SelectLatest(DeviceType deviceType, string baseVersion)
        {
            if (deviceType != DeviceType.SilhouetteStar2)
            {
                throw new NotSupportedException("Connect only supports SilhouetteStar 2");
            }

            var patch = Silhouette2PatchService.SelectLatestM2Patch(baseVersion);
            return patch != null ? Silhouette2Patch.MapToSoftwareVersionDto(patch) : null;
        }

        public override List<SoftwareVersionDto> Select(DeviceType deviceType)
        {
            if (deviceType != DeviceType.SilhouetteStar2)
            {
                throw new NotSupportedException("Connect only supports SilhouetteStar 2");
            }

            // Patches whose mapping yields null are dropped, so the list holds only mapped
            // versions and may be empty.
            return Silhouette2PatchService.SelectM2Patches()
                .Select(Silhouette2Patch.MapToSoftwareVersionDto)
                .Where(p => p != null)
                .ToList();
        }

        /// <summary>
        /// Saves the image.
        /// </summary>
        /// <param name="sdr">The SDR info for the image.</param>
        /// <param name="sdrContent">The raw SDR image content.</param>
        /// <returns>Details of the image that was created from this process.</returns>
        /// <remarks>The call is made while holding the sync lock (<see cref="syncLock"/>).</remarks>
        public override Task<IOperationResult<RawImageViewModel>> SaveImageAsync(SdrDto sdr, byte[] sdrContent)
        {
            // The using block disposes the handle from TakeSyncLock when the base call returns its
            // task or throws.
            using (syncLock.TakeSyncLock())
            {
                return base.SaveImageAsync(sdr, sdrContent);
            }
        }

        public override StaffDto LoadStaffUser(Guid staffUserId, bool includeDeleted)
        {
            // The lock handle is disposed once the base load returns or throws.
            using (syncLock.TakeSyncLock())
            {
                return base.LoadStaffUser(staffUserId, includeDeleted);
            }
        }
    }
}
