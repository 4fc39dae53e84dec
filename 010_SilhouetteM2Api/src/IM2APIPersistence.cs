/*
 * Database operations used by the M2 API: patient and staff lookups, camera settings and
 * registration, firmware version queries, and saving and checking images.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Models;

namespace Silhouette.M2.Api
{
    /// <summary>
    /// M2.Api specific database abstraction
    /// </summary>
    public interface IM2APIPersistence
    {
        PatientDto LoadPatientDto(Guid patientId);

        StaffDto LoadStaffUser(Guid staffUserId, bool includeDeleted);

        /// <summary>
        /// Returns settings that need to be sent to the clients.
        /// </summary>
        /// <returns>Camera settings.</returns>
        CameraSettingsDto GetCameraSettings();

        void SaveCameraIfNotExists(string modelNo, string revisionNo, string serialNumber);

        /// <summary>
        /// CameraUpgradeManager treats null as "no version for this base" and then falls back to
        /// Select.
        /// </summary>
        SoftwareVersionDto SelectLatest(DeviceType m2Camera, string baseVersion);

        List<SoftwareVersionDto> Select(DeviceType m2Camera);

        /// <summary>
        /// The upgrade controller checks the returned path with File.Exists before streaming it.
        /// </summary>
        string GetCabInstallPath(string cabName);

        /// <summary>
        /// The SDR service's Create uses the same signature and result type.
        /// </summary>
        Task<IOperationResult<RawImageViewModel>> SaveImageAsync(SdrDto sdr, byte[] sdrContent);

        bool DoesImageExistInDatabase(Guid imageId);
    }
}
