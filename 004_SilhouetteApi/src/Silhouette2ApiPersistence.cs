/*
 * Implements the IM2APIPersistence contract by reading and writing through the data-access domain
 * classes and injected services, then mapping rows into the DTOs that contract expects. Staff,
 * patient and software-version lookups return null or an empty list when nothing is found, instead
 * of throwing. Image saving is handed to the SDR service, and its result is re-typed with Convert.
 * Camera settings come from the scanner settings service and throw when that call fails. The class
 * holds only the injected dependencies and a logger, so each call is independent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Silhouette.Api.Admin;
using Silhouette.Api.Image;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.M2.Api;
using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Models;
using Silhouette.Shared;
using Silhouette.Shared.Util;
using SoftwareVersion = Silhouette.DataAccess.Domain.SoftwareVersion;
using StaffUser = Silhouette.DataAccess.Domain.StaffUser;

namespace Silhouette.Api
{
    public class Silhouette2ApiPersistence : IM2APIPersistence
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Silhouette2ApiPersistence));

        private readonly IPatientRepository patientRepository;
        private readonly IScannerSettingsService scannerService;
        private readonly ISdrService sdrService;
        private readonly IDirectoryManager directoryManager;
        private readonly IPatientDemographicService patientDemographicService;

        /// <summary>
        /// Every dependency is required, and a null one throws ArgumentNullException at
        /// construction rather than on first use.
        /// </summary>
        public Silhouette2ApiPersistence( 
            IPatientRepository patientRepository, 
            IScannerSettingsService scannerSettingsService, 
            ISdrService sdrService, 
            IDirectoryManager directoryManager,
            IPatientDemographicService patientDemographicService)
        {
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            scannerService = scannerSettingsService ?? throw new ArgumentNullException(nameof(scannerSettingsService));
            this.sdrService = sdrService ?? throw new ArgumentNullException(nameof(sdrService));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.patientDemographicService = patientDemographicService ?? throw new ArgumentNullException(nameof(patientDemographicService));
        }

        public virtual string GetCabInstallPath(string cabName)
        {
            return directoryManager.GetCabInstallPath(cabName);
        }

        public void SaveCameraIfNotExists(string modelNo, string revisionNo, string serialNumber)
        {
            // Do nothing
        }

        /// <summary>
        /// Both overloads pass the loaded domain object to MapStaffUser, which turns a null load
        /// into a null DTO.
        /// </summary>
        public virtual StaffDto LoadStaffUser(Guid staffUserId, bool includeDeleted)
        {
            var staffUser = DataAccess.Domain.StaffUser.Load(staffUserId, includeDeleted);
            return MapStaffUser( staffUser);
        }

        public virtual StaffDto LoadStaffUser(string login)
        {
            var staffUser = DataAccess.Domain.StaffUser.LoadByLogin(login);
            return MapStaffUser(staffUser);
        }

        /// <summary>
        /// Returns null with a logged warning for an empty id and for an id the repository cannot
        /// find. Name is the first and last name joined by one space, and the date of birth is
        /// formatted by ToOrganisationDateString.
        /// </summary>
        public virtual PatientDto LoadPatientDto(Guid patientId)
        {
            if (patientId == Guid.Empty)
            {
                Log.Warn("The patient Id is empty.  Unable to find the patient.");
                return null;
            }

            var patient = patientRepository.Get(patientId);

            if (patient == null)
            {
                Log.Warn($"The patient Id is invalid.  Unable to find a patient.  Patient Id: {patientId}");
                return null;
            }

            return new PatientDto
            {
                Id = patient.Row.id,
                DateOfBirth = patient.Row.dateOfBirth.ToOrganisationDateString(),
                Name = patient.Row.firstName + " " + patient.Row.lastName,
                PatientId = patient.Row.domainId,
                PatientIdLabel = patientDemographicService.GetPatientIdLabel(patient)
            };
        }

        /// <summary>
        /// Returns null when no matching camera software version exists. Otherwise it copies the
        /// row's cab name, device type, hash, install date and version.
        /// </summary>
        public virtual SoftwareVersionDto SelectLatest(DeviceType m2Camera, string baseVersion)
        {
            var item = DataAccess.Domain.SoftwareVersion.SelectLatest(DeviceType.Camera, baseVersion);

            return item == null
                       ? null
                       : new SoftwareVersionDto
                       {
                           CabName = item.Row.cabName,
                           DeviceType = (DeviceType)item.Row.deviceType,
                           FileHash = item.Row.fileHash,
                           Installed = item.Row.dateInstalled,
                           Version = item.Row.version
                       };
        }

        /// <summary>
        /// Maps every stored version of the device type to a DTO, and no rows give an empty list.
        /// </summary>
        public virtual List<SoftwareVersionDto> Select(DeviceType deviceType)
        {
            var items = SoftwareVersion.Select( deviceType);

            var list = items.Select(x => new SoftwareVersionDto
                                        {
                                            CabName = x.Row.cabName,
                                            DeviceType = (DeviceType)x.Row.deviceType,
                                            FileHash = x.Row.fileHash,
                                            Installed = x.Row.dateInstalled,
                                            Version = x.Row.version
                                        })
                                  .ToList();

            return list;
        }

        /// <summary>
        /// Both arguments are checked before the SDR service is called. The service result is
        /// re-typed through Convert, so MapImageCaptureToRawImage runs only for Ok and Conflict
        /// results, and other statuses keep their errors or message.
        /// </summary>
        public virtual async Task<IOperationResult<RawImageViewModel>> SaveImageAsync(SdrDto sdr, byte[] sdrContent)
        {
            if (sdr == null)
            {
                throw new ArgumentNullException(nameof(sdr));
            }

            if (sdrContent == null)
            {
                throw new ArgumentNullException(nameof(sdrContent));
            }

            var result = await sdrService.SaveSdr( sdr, sdrContent);
            return result.Convert( MapImageCaptureToRawImage);
        }

        /// <summary>
        /// True whenever ImageCapture.Load returns an object for the id.
        /// </summary>
        public Boolean DoesImageExistInDatabase(Guid imageId)
        {
            var image = ImageCapture.Load( imageId);
            return image != null;
        }

        /// <summary>
        /// A failed timer lookup is logged and thrown as ApplicationException, so callers never
        /// receive partial settings. Each timer passes through Clamp with its own pair of bounds:
        /// 60 and 1200, 1 and 10, and 60 and 3600.
        /// </summary>
        public CameraSettingsDto GetCameraSettings()
        {
            var result = scannerService.GetTimers();

            if (!result.Success)
            {
                Log.Error("Error loading configuration");
                throw new ApplicationException("Error loading configuration");
            }

            var configuration = new CameraSettingsDto
            {
                IdleTimeNoImages = result.Result.IdleTimeNoImagesSeconds.Clamp(60, 1200),
                IdleTimeoutWithImagesCount = result.Result.IdleTimeoutWithImagesCount.Clamp(1, 10),
                SleepTimeBeforeTurnOff = result.Result.SleepTimeBeforeTurnOffSeconds.Clamp(60, 3600)
            };

            return configuration;
        }
        
        /// <summary>
        /// Copies the id, names and login, and a null staff user gives null.
        /// </summary>
        private static StaffDto MapStaffUser(StaffUser staffUser)
        {
            if (staffUser == null)
            {
                return null;
            }

            var information = new StaffDto
            {
                FirstName = staffUser.Row.firstName,
                Id = staffUser.Id,
                LastName = staffUser.Row.lastName,
                Login = staffUser.Row.login
            };

            return information;
        }

        /// <summary>
        /// The arguments are positional and follow the RawImageViewModel constructor's order, and
        /// the fourth is always an empty string. This method reads Format.Row, so the capture's
        /// format must be present.
        /// </summary>
        private static RawImageViewModel MapImageCaptureToRawImage(ImageCapture newImage )
        {
            var imageCaptureReport = new RawImageViewModel(
                newImage.Row.id,
                newImage.Row.patientFk,
                newImage.Row.capturedByStaffUserFk,
                string.Empty,
                newImage.Row.date,
                newImage.AllowTracing,
                newImage.Format.Row.hasLaserDetection,
                newImage.Format.Row.description,
                newImage.Version,
                newImage.Width,
                newImage.Height,
                newImage.ImageType);

            return imageCaptureReport;
        }
    }
}
