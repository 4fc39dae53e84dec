using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.Common.Util;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Api.SignalR;
using Silhouette.M2.Models;

namespace Silhouette.M2.Api.Tests
{
    /// <summary>The database behind the camera API (SQL Server in the program), kept in memory.</summary>
    public sealed class InMemoryPersistence : IM2APIPersistence
    {
        /// <summary>
        /// The collections are public so tests can seed them and inspect what the API wrote.
        /// </summary>
        public Dictionary<Guid, PatientDto> Patients { get; } = new Dictionary<Guid, PatientDto>();

        public HashSet<Guid> StaffUsers { get; } = new HashSet<Guid>();

        public List<SoftwareVersionDto> Versions { get; } = new List<SoftwareVersionDto>();

        public string CabFolder { get; set; } = System.IO.Path.GetTempPath();

        public List<SdrDto> SavedImages { get; } = new List<SdrDto>();

        public List<string> Cameras { get; } = new List<string>();

        /// <summary>
        /// An unknown patient gives null.
        /// </summary>
        public PatientDto LoadPatientDto(Guid patientId) => Patients.TryGetValue(patientId, out var patient) ? patient : null;

        /// <summary>
        /// Staff users are found only by id; includeDeleted has no effect here.
        /// </summary>
        public StaffDto LoadStaffUser(Guid staffUserId, bool includeDeleted) => StaffUsers.Contains(staffUserId) ? new StaffDto() : null;

        public CameraSettingsDto GetCameraSettings() => new CameraSettingsDto();

        public void SaveCameraIfNotExists(string modelNo, string revisionNo, string serialNumber)
        {
            lock (Cameras)
            {
                Cameras.Add(serialNumber);
            }
        }

        public SoftwareVersionDto SelectLatest(DeviceType m2Camera, string baseVersion)
        {
            // Matches on the base part of "base-patch". Both parts are fixed-width digit
            // timestamps, so descending string order puts the newest patch first.
            return Versions.Where(v => v.DeviceType == m2Camera && new Common.M2.M2PatchVersion(v.Version).Base == baseVersion)
                .OrderByDescending(v => v.Version)
                .FirstOrDefault();
        }

        public List<SoftwareVersionDto> Select(DeviceType m2Camera) => Versions.Where(v => v.DeviceType == m2Camera).ToList();

        public string GetCabInstallPath(string cabName) => System.IO.Path.Combine(CabFolder, cabName);

        /// <summary>
        /// Always reports success and echoes the image's id, patient, staff user, date and type
        /// back.
        /// </summary>
        public Task<IOperationResult<RawImageViewModel>> SaveImageAsync(SdrDto sdr, byte[] sdrContent)
        {
            SavedImages.Add(sdr);
            IOperationResult<RawImageViewModel> result = OperationResult<RawImageViewModel>.Ok(
                new RawImageViewModel(sdr.SdrId, sdr.PatientId, sdr.StaffUserId, "serial", sdr.CreationDate, true, false, null, 1, 640, 480, sdr.ImageType));
            return Task.FromResult(result);
        }

        /// <summary>
        /// Reads SavedImages, so any id saved once counts as existing.
        /// </summary>
        public bool DoesImageExistInDatabase(Guid imageId) => SavedImages.Any(i => i.SdrId == imageId);
    }

    /// <summary>The signed-in browser user; here the staff user id the test browser puts in its query string.</summary>
    public sealed class QueryStringUser : IGetUserFromContext
    {
        public Guid? GetCurrentStaffUserId(HubCallerContext hubCallerContext)
        {
            // A missing or unparsable "staff" value gives null, which the hub treats as no
            // signed-in user.
            return Guid.TryParse(hubCallerContext.QueryString["staff"], out var id) ? id : (Guid?)null;
        }
    }
}
