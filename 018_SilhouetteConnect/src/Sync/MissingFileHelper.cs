/*
 * Picks which image scan files a sync must download. GetRequiredImagesList reads every image
 * capture row, skips those whose scan data record already exists locally, and asks
 * ShouldDownloadImage about each of the rest. ShouldDownloadImage applies the SyncImageLimit
 * configuration values and the current staff user's pinned patients. Each accepted image becomes a
 * FileDownloadDetails holding its download URL and local path. The patientIds and
 * baselineAssessmentIds sets are created once per run and filled lazily by IsBaselineImage, so
 * each patient's baselines are loaded at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Silhouette.Api.Admin.Configuration;
using Silhouette.Common.Sync;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.Connect.Sync
{
    public class MissingFileHelper : IMissingFileHelper
    {
        private readonly IConfigurationRepository configurationRepository;
        private readonly IWoundRepository woundRepository;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IImageBaselineDataAccess imageBaselineDataAccess;
        private readonly IScanDataRecordRepository scanDataRecordRepository;

        public MissingFileHelper(IConfigurationRepository configurationRepository, IWoundRepository woundRepository, IScanDataRecordRepository scanDataRecordRepository, IAssessmentTypeDataLoader assessmentTypeDataLoader, IImageBaselineDataAccess imageBaselineDataAccess)
        {
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.imageBaselineDataAccess = imageBaselineDataAccess ?? throw new ArgumentNullException(nameof(imageBaselineDataAccess));
            this.scanDataRecordRepository = scanDataRecordRepository ?? throw new ArgumentNullException(nameof(scanDataRecordRepository));
        }

        /// <summary>
        /// Throws ArgumentNullException for a null set. An empty set still yields images chosen by
        /// the configured limits, because the set only forces extra downloads.
        /// </summary>
        public List<FileDownloadDetails> GetMissingFilesList(ISet<Guid> imageIdsToDownload)
        {
            if (imageIdsToDownload is null)
            {
                throw new ArgumentNullException(nameof(imageIdsToDownload));
            }

            var list = new List<FileDownloadDetails>();
            list.AddRange(GetRequiredImagesList(imageIdsToDownload));
            return list;
        }

        private IEnumerable<FileDownloadDetails> GetRequiredImagesList(ISet<Guid> imageIdsToDownload)
        {
            var imageCaptures = ImageCapture.Select(false);
            // The count of all capture rows is an upper bound on the result, so it is used as the
            // initial capacity.
            var fileDownloadDetails = new List<FileDownloadDetails>(imageCaptures.Count);

            var patientIds = new HashSet<Guid>();
            var baselineAssessmentIds = new HashSet<Guid>();
            // Stays empty when no staff user is logged in, so every patient then falls under the
            // unpinned day limit.
            var pinnedPatientIds = new HashSet<Guid>();

            var loggedInUser = ClaimsPrincipal.Current.GetStaffUserId();
            if (loggedInUser != null)
            {
                pinnedPatientIds = StaffUserPatientShortlistPin.SelectByUser(loggedInUser.Value, false).Select(p => p.PatientId).ToHashSet();
            }

            // Defaults used when a value is absent: inactive wounds excluded, baseline images
            // always downloaded, and both day limits 0.
            var sychImageLimitConfigGroup = configurationRepository.GetGroup(ConfigurationConstants.ConfigurationGroup.SyncImageLimit);

            var syncImageLimitParameters = new SyncImageLimitParameters
            {
                IncludeInactiveWounds = ConfigurationConstants.FromBooleanDbValue(sychImageLimitConfigGroup.GetConfigurationValue("sync-image-limit.include-inactive-wounds", "false")),
                AlwaysDownloadBaselineImages = ConfigurationConstants.FromBooleanDbValue(sychImageLimitConfigGroup.GetConfigurationValue("sync-image-limit.always-download-baseline-images", "true")),
                DaysPinnedPatients = sychImageLimitConfigGroup.GetConfigurationValue<int>("sync-image-limit.days-for-pinned-patients", 0),
                DaysUnpinnedPatients = sychImageLimitConfigGroup.GetConfigurationValue<int>("sync-image-limit.days-for-non-pinned-patients", 0)
            };

            foreach (var imageCapture in imageCaptures)
            {
                // Images already stored locally are never downloaded again, whatever the limits
                // say.
                if (scanDataRecordRepository.Exists(imageCapture.id))
                {
                    continue; // Already present locally
                }

                if (ShouldDownloadImage(imageCapture, patientIds, baselineAssessmentIds, syncImageLimitParameters, pinnedPatientIds, imageIdsToDownload))
                {
                    fileDownloadDetails.Add(new FileDownloadDetails(
                        FileTransferType.Image,
                        FileDownloadUrlGenerator.GetSdrUrl(imageCapture.id),
                        Database.Instance.Images.ScanDataRecord.GetFilePath(imageCapture.id),
                        imageCapture.id));
                }
            }

            return fileDownloadDetails;
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. Images not on a wound form are
        /// downloaded, then explicitly requested images, then images of inactive wounds are dropped
        /// unless included, then baselines are kept when enabled, and anything left is judged by
        /// assessment age. A requested image is therefore downloaded even when its wound is
        /// inactive.
        /// </summary>
        private bool ShouldDownloadImage(ImageCapture_rowdata imageCapture, HashSet<Guid> patientIds, HashSet<Guid> baselineAssessmentIds, SyncImageLimitParameters syncImageLimitParameters, HashSet<Guid> pinnedPatientIds, ISet<Guid> imageIdsToDownload)
        {
            if (imageCapture.woundAttributeFk == null)
            {
                return true; // not on wound form
            }

            if (imageIdsToDownload.Contains(imageCapture.id))
            {
                return true;
            }

            // Each remaining image loads its wound attribute and that attribute's assessment,
            // giving one pair of loads per image.
            var attribute = WoundAttribute.Load(imageCapture.woundAttributeFk.Value);
            var assessment = Series.Load(attribute.Row.seriesFk);

            if (!syncImageLimitParameters.IncludeInactiveWounds && IsWoundInactive(assessment.WoundFk))
            {
                return false;
            }

            if (syncImageLimitParameters.AlwaysDownloadBaselineImages && IsBaselineImage(imageCapture, patientIds, baselineAssessmentIds, assessment))
            {
                return true;
            }

            // Has this assessment been updated recently
            var daysOld = DateTime.UtcNow - assessment.Date.ToDateTimeUtc();
            var daysLimit = pinnedPatientIds.Contains(assessment.PatientId) ? syncImageLimitParameters.DaysPinnedPatients : syncImageLimitParameters.DaysUnpinnedPatients;
            // TimeSpan.Days counts whole days and drops the rest. An assessment 36 hours old gives
            // 1, so it passes a limit of 1 but fails a limit of 0. With both limits left at 0,
            // only assessments under 24 hours old pass. A future-dated assessment gives a negative
            // value and always passes.
            return daysOld.Days <= daysLimit;
        }

        /// <summary>
        /// The first image seen for a patient records the patient and adds that patient's baseline
        /// assessment ids to the shared set. Baselines without an assessment id are ignored. Later
        /// images test only the accumulated set, and assessment ids from all patients sit in that
        /// one set.
        /// </summary>
        private bool IsBaselineImage(ImageCapture_rowdata imageCapture, HashSet<Guid> patientIds, HashSet<Guid> baselineAssessmentIds, Series assessment)
        {
            if (!patientIds.Contains(imageCapture.patientFk))
            {
                patientIds.Add(imageCapture.patientFk);
                var baselines = imageBaselineDataAccess.GetPatientImageBaselines(imageCapture.patientFk);
                foreach (var baselineDto in baselines)
                {
                    if (baselineDto.AssessmentId.HasValue)
                    {
                        baselineAssessmentIds.Add(baselineDto.AssessmentId.Value);
                    }
                }
            }

            if (baselineAssessmentIds.Contains(assessment.Id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An empty wound id counts as active. Otherwise the wound's current state is resolved
        /// through its assessment type version to a lookup entry, and that entry's
        /// IsActiveWoundState flag decides.
        /// </summary>
        private bool IsWoundInactive(Guid woundId)
        {
            if (woundId != Guid.Empty)
            {
                var woundState = woundRepository.GetCurrentWoundStateForWound(woundId);
                var assessmentTypeData = assessmentTypeDataLoader.Get(woundState.AssessmentTypeVersionId);
                var selectedWoundState = assessmentTypeData.GetWoundStateAttributeLookup(woundState.AttributeLookupId);
                if (!selectedWoundState.IsActiveWoundState)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
