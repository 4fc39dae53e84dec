/*
 * Reads the system's stored name/value configuration rows and reshapes them into typed section
 * objects for the admin API, and writes edited sections back as rows. Each read fetches rows from
 * the configuration repository, and Mobile 3D reads also fetch the current certificates. Those
 * rows pass through a set of static converters, each of which reads its own keys, falls back to a
 * local default and parses or limits numbers. Updates run in a fixed order: a null check, then the
 * validator, then flattening the DTO into rows, one repository write per row, and finally a fresh
 * read so the response shows what is now stored. The two conversion directions are kept apart in
 * regions, and a key that is read but never written back can only be changed outside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.Common.Util;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using AuthenticationCertificate = Silhouette.Api.Admin.Configuration.AuthenticationCertificate;

namespace Silhouette.Api.Admin.Configuration
{
	/// <summary>
	/// The class keeps no state beyond its three injected collaborators, and every converter is
	/// static. Two calls to the same getter therefore differ only if the repositories return
	/// different data.
	/// </summary>
	public class ConfigurationService : IConfigurationService
	{
		// Minute values for timeout options presented to users
		private const int DefaultCentralIdleSessionTimeoutMinutes = 10;
		/// <summary>
		/// These are the inclusive day limits for Mobile 3D cleanup. They are applied with Clamp
		/// both when stored values are read and when edited values are written, so a value outside
		/// the range never reaches the DTO or the store through this class. For example, 400
		/// becomes 365 and 3 becomes 7.
		/// </summary>
		private const int Mobile3DJpegFileRemovalMinDays = 7;
		private const int Mobile3DJpegFileRemovalMaxDays = 365;
		private const int Mobile3DOutputFileRemovalMinDays = 7;
		private const int Mobile3DOutputFileRemovalMaxDays = 365;

		/// <summary>
		/// The configuration repository is the single source of name/value rows for every getter
		/// and the target of every write, while the certificate repository is only read to fill the
		/// Mobile 3D certificate slots.
		/// </summary>
		private readonly IConfigurationRepository configurationRepository;
		private readonly IConfigurationValidator validator;
		private readonly IAuthenticationCertificateRepository authenticationCertificateRepository;

		/// <summary>
		/// A null dependency fails at construction with ArgumentNullException, so no method needs
		/// to check these fields again later.
		/// </summary>
		public ConfigurationService(IConfigurationValidator validator, IConfigurationRepository configurationRepository, IAuthenticationCertificateRepository authenticationCertificateRepository)
		{
			this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
			this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
			this.authenticationCertificateRepository = authenticationCertificateRepository ?? throw new ArgumentNullException(nameof(authenticationCertificateRepository));
		}

		/// <summary>
		/// Builds the complete DTO from one snapshot of all rows plus the current certificates, so
		/// every section sees the same data.
		/// </summary>
		public IOperationResult<ConfigurationDto> GetAll()
		{
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations = configurationRepository.GetAll();
			IReadOnlyList<Silhouette.DataAccess.Domain.AuthenticationCertificate> activeMobile3dCertificates = authenticationCertificateRepository.GetCurrent();
			ConfigurationDto dto = ToConfigurationDto(configurations, activeMobile3dCertificates);
			// The converter has already decrypted the stored password into the DTO, and it is
			// blanked here before returning. The client can still tell from
			// AuthorizationBasicPasswordHasBeenSet whether a password exists, and
			// ToConfigurationList(IntegrationConfiguration) relies on that pairing to keep the
			// stored password when an empty one comes back.
			dto.Integration.AuthorizationBasicPassword = string.Empty;
			// DataArchive comes from process settings, not from configuration rows, so
			// ToConfigurationDto leaves it out and only this method fills it in.
			dto.DataArchive = GetDataArchiveConfiguration();
			return OperationResult<ConfigurationDto>.Ok(dto);
		}

		/// <summary>
		/// Loads every row, even though only the boundary detection keys are used, because the
		/// converter takes the whole list and picks out its own keys.
		/// </summary>
		public IOperationResult<AutomaticBoundaryDetectionConfiguration> GetAutomaticBoundaryDetectionConfiguration()
		{
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations = configurationRepository.GetAll();
			AutomaticBoundaryDetectionConfiguration dto = ToAutomaticBoundaryDetectionDto(configurations);

			return OperationResult<AutomaticBoundaryDetectionConfiguration>.Ok(dto);
		}

		/// <summary>
		/// Like the other list-based getters, this loads all rows and lets ToHelpUrlDto pick out
		/// the help URL key.
		/// </summary>
		public IOperationResult<HelpUrlConfiguration> GetHelpUrlConfiguration()
		{
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations = configurationRepository.GetAll();
			HelpUrlConfiguration dto = ToHelpUrlDto(configurations);

			return OperationResult<HelpUrlConfiguration>.Ok(dto);
		}

		public IOperationResult<OrdersConfiguration> GetOrdersConfiguration()
		{
			// Only one row is fetched by name. It is wrapped in a one-element array so the same
			// list-based converter used by ToConfigurationDto can be reused without a separate
			// single-row path. The next three getters follow the same pattern.
			var configuration = configurationRepository.GetByName(ConfigurationConstants.ConfigurationName.OrdersEnabled);
			var dto = ToOrdersConfigurationDto(new[] { configuration });

			return OperationResult<OrdersConfiguration>.Ok(dto);
		}

		public IOperationResult<SearchAutomaticallyConfiguration> GetSearchConfiguration()
		{
			var configuration = configurationRepository.GetByName(ConfigurationConstants.ConfigurationName.SearchAutomaticallyEnabled);
			var dto = ToSearchConfigurationDto(new[] { configuration });

			return OperationResult<SearchAutomaticallyConfiguration>.Ok(dto);
		}

		public IOperationResult<ProgressNotesConfiguration> GetProgressNotesConfiguration()
		{
			var configuration = configurationRepository.GetByName(ConfigurationConstants.ConfigurationName.ProgressNotesEnabled);
			var dto = ToProgressNotesConfigurationDto(new[] { configuration });

			return OperationResult<ProgressNotesConfiguration>.Ok(dto);
		}

		public IOperationResult<MessagesConfiguration> GetMessagesConfiguration()
		{
			var configuration = configurationRepository.GetByName(ConfigurationConstants.ConfigurationName.MessagesEnabled);
			var dto = ToMessagesConfigurationDto(new[] { configuration });

			return OperationResult<MessagesConfiguration>.Ok(dto);
		}

		public IOperationResult<AboutScreenConfiguration> GetAboutScreenConfiguration()
		{
			var configuration = configurationRepository.GetByName(ConfigurationConstants.ConfigurationName.AboutShowDatabaseVersion);
			var dto = ToAboutScreenConfigurationDto(new[] { configuration });

			return OperationResult<AboutScreenConfiguration>.Ok(dto);
		}

		/// <summary>
		/// The mobile settings are built from all rows, with numeric defaults supplied by the
		/// converter when keys are absent.
		/// </summary>
		public IOperationResult<SilhouetteMobileConfiguration> GetSilhouetteMobileConfiguration()
		{
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations = configurationRepository.GetAll();
			var dto = ToSilhouetteMobileConfigurationDto(configurations);

			return OperationResult<SilhouetteMobileConfiguration>.Ok(dto);
		}

		public IOperationResult<MobileCaptureConfiguration> GetMobileCaptureConfiguration()
		{
			// Unlike most getters, this reads only the MobileCapture group. That is enough because
			// its converter reads a single key, and it avoids loading every row.
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations = configurationRepository.GetGroup(ConfigurationConstants.ConfigurationGroup.MobileCapture);
			MobileCaptureConfiguration dto = ToMobileCaptureConfigurationDto(configurations);

			return OperationResult<MobileCaptureConfiguration>.Ok(dto);
		}

		/// <summary>
		/// The Mobile 2D converter reads resize thresholds as nullable integers, so when those keys
		/// are absent the DTO carries null rather than a number.
		/// </summary>
		public IOperationResult<Mobile2DConfiguration> GetMobile2DConfiguration()
		{
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations = configurationRepository.GetAll();
			Mobile2DConfiguration dto = ToMobile2DConfigurationDto(configurations);

			return OperationResult<Mobile2DConfiguration>.Ok(dto);
		}

		/// <summary>
		/// Certificates are loaded next to the rows because the Mobile 3D DTO reports the active
		/// and pending certificate as well as the stored settings.
		/// </summary>
		public IOperationResult<Mobile3DConfiguration> GetMobile3DConfiguration()
		{
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations = configurationRepository.GetAll();
			IReadOnlyList<Silhouette.DataAccess.Domain.AuthenticationCertificate> activeMobile3dCertificates = authenticationCertificateRepository.GetCurrent();
			Mobile3DConfiguration dto = ToMobile3DConfigurationDto(configurations, activeMobile3dCertificates);

			return OperationResult<Mobile3DConfiguration>.Ok(dto);
		}

		/// <summary>
		/// The login DTO also embeds the help URL and the about-screen flag, which is why all rows
		/// are loaded and not only the login keys.
		/// </summary>
		public IOperationResult<LoginConfiguration> GetLoginConfiguration()
		{
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations = configurationRepository.GetAll();
			LoginConfiguration dto = ToLoginConfigurationDto(configurations);

			return OperationResult<LoginConfiguration>.Ok(dto);
		}

		/// <summary>
		/// This returns the integration section straight from its converter. The password field
		/// holds whatever ToIntegrationDto decrypted, and, unlike GetAll, nothing clears it here.
		/// </summary>
		public IOperationResult<IntegrationConfiguration> GetIntegrationConfiguration()
		{
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations = configurationRepository.GetAll();
			IntegrationConfiguration dto = ToIntegrationDto(configurations);

			return OperationResult<IntegrationConfiguration>.Ok(dto);
		}

		/// <summary>
		/// This returns the bare DTO without an operation result wrapper, so callers get no status
		/// and receive the converter's fallbacks (10,000,000 pixels, 3,000,000 minimum, quality 90)
		/// when rows are missing or unparsable.
		/// </summary>
		public ImageSdrConfiguration GetImageSdrConfiguration()
		{
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations = configurationRepository.GetAll();
			return ToImageSdrConfigurationDto(configurations);
		}

		/// <summary>
		/// Archive is enabled only when the API is not running as Connect and the environment flag
		/// is on. For example, a Connect instance reports false even if the environment flag is
		/// set.
		/// </summary>
		private static DataArchiveConfiguration GetDataArchiveConfiguration()
		{
			return new DataArchiveConfiguration
			{
				Enabled = !ApiSettings.IsConnect && EnvironmentVariable.DataArchive.Enabled,
			};
		}

		/// <summary>
		/// Steps must run in this order. A null DTO and validation errors both return
		/// ValidationError before anything is written, so a rejected request leaves the store
		/// untouched.
		/// </summary>
		public IOperationResult<ConfigurationDto> Update(ConfigurationDto configuration)
		{
			if (configuration == null)
			{
				return OperationResult<ConfigurationDto>.Error(OperationStatus.ValidationError, "A Configuration DTO is required.");
			}

			// The validator sees the whole DTO. Any error it returns stops the update, and all of
			// its errors are passed back together rather than only the first.
			IReadOnlyList<OperationError> errors = validator.CanUpdate(configuration);
			if (errors.Any())
			{
				return OperationResult<ConfigurationDto>.Error(OperationStatus.ValidationError, errors.ToArray());
			}

			// Only sections that are not null are flattened, so a client can send a partial DTO
			// and update just those sections. Sections this method does not flatten, such as
			// ImageSdr, Mobile2D, SilhouetteMobile, ESignature and AssessmentFilter, are ignored
			// on update.
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> allConfigurationItems = ToConfigurationList(configuration);
			foreach (Silhouette.DataAccess.Domain.Configuration configurationItem in allConfigurationItems)
			{
				// Each row is written by its own repository call, in the order ToConfigurationList
				// added it, keyed by name with the already converted value.
				configurationRepository.Update(configurationItem.Name, configurationItem.Value);
			}

			// All rows are re-read after writing so the response reflects stored values, including
			// any day limits applied during conversion. The password is blanked again, as in
			// GetAll. DataArchive is not set on this path.
			ConfigurationDto updatedConfiguration = ToConfigurationDto(configurationRepository.GetAll(), authenticationCertificateRepository.GetCurrent());
			updatedConfiguration.Integration.AuthorizationBasicPassword = string.Empty;
			return OperationResult<ConfigurationDto>.Ok(updatedConfiguration);
		}

		/// <summary>
		/// This is the single-section version of Update for Mobile 3D: a null check, then the
		/// Mobile 3D validator, then writes, and then a re-read.
		/// </summary>
		public IOperationResult<Mobile3DConfiguration> UpdateMobile3DConfiguration(Mobile3DConfiguration configuration)
		{
			if (configuration == null)
			{
				return OperationResult<Mobile3DConfiguration>.Error(OperationStatus.ValidationError, "A Configuration 3D DTO is required.");
			}

			// Validation here uses CanUpdateMobile3D rather than CanUpdate, so the rules checked
			// differ from those used for a full update that includes a Mobile3D section.
			IReadOnlyList<OperationError> errors = validator.CanUpdateMobile3D(configuration);
			if (errors.Any())
			{
				return OperationResult<Mobile3DConfiguration>.Error(OperationStatus.ValidationError, errors.ToArray());
			}

			// Only the processing service, cleanup and alert keys are written. Resize thresholds,
			// JPEG quality and certificate details in the incoming DTO are not stored by this
			// call.
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> allConfigurationItems = ToConfigurationList(configuration);
			foreach (Silhouette.DataAccess.Domain.Configuration configurationItem in allConfigurationItems)
			{
				configurationRepository.Update(configurationItem.Name, configurationItem.Value);
			}

			// The re-read is limited to the Mobile3D group, so the returned DTO is built only from
			// that group's rows plus the current certificates, and any key missing from them falls
			// back to the converter's defaults.
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> updatedConfigurationItems = configurationRepository.GetGroup(ConfigurationConstants.ConfigurationGroup.Mobile3D);
			Mobile3DConfiguration updatedConfiguration = ToMobile3DConfigurationDto(updatedConfigurationItems, authenticationCertificateRepository.GetCurrent());

			return OperationResult<Mobile3DConfiguration>.Ok(updatedConfiguration);
		}
		
		#region Domain model to ConfigurationDto conversion methods
		/// <summary>
		/// Every section converter gets the same row list, and each picks out only its own keys, so
		/// the order of the assignments does not matter. Certificates are passed only to the Mobile
		/// 3D converter. DataArchive is left unset for callers to fill in.
		/// </summary>
		private static ConfigurationDto ToConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations, IReadOnlyList<Silhouette.DataAccess.Domain.AuthenticationCertificate> currentMobile3dCertificates)
		{
			return new ConfigurationDto
			{
				AutomaticBoundaryDetection = ToAutomaticBoundaryDetectionDto(configurations),
				HelpUrl = ToHelpUrlDto(configurations),
				Integration = ToIntegrationDto(configurations),
				Orders = ToOrdersConfigurationDto(configurations),
				SearchAutomatically = ToSearchConfigurationDto(configurations),
				BarcodeRegularExpression = ToBarcodeRegularExpressionDto(configurations),
				ProgressNotes = ToProgressNotesConfigurationDto(configurations),
				CopyAssessmentNotes = ToCopyAssessmentNotesConfigurationDto(configurations),
				Messages = ToMessagesConfigurationDto(configurations),
				AboutScreen = ToAboutScreenConfigurationDto(configurations),
				PatternHiding = ToPatternHidingConfigurationDto(configurations),
				ImageSdr = ToImageSdrConfigurationDto(configurations),
				MobileCapture = ToMobileCaptureConfigurationDto(configurations),
				SilhouetteMobile = ToSilhouetteMobileConfigurationDto(configurations),
				Mobile2D = ToMobile2DConfigurationDto(configurations),
				Mobile3D = ToMobile3DConfigurationDto(configurations, currentMobile3dCertificates),
				Login = ToLoginConfigurationDto(configurations),
				Synchronization = ToSynchronizationConfigurationDto(configurations),
				ESignature = ToESignatureDto(configurations),
				AssessmentFilter = ToAssessmentFilterDto(configurations),
				ImageReplication = ToImageReplicationConfiguration(configurations),
			};
		}

		/// <summary>
		/// This converter and the similar boolean ones below all follow one pattern: read the key
		/// with "false" as the default text, then convert that text to a bool with
		/// FromBooleanDbValue. A missing row therefore reads as disabled.
		/// </summary>
		private static OrdersConfiguration ToOrdersConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			const string ordersEnabledDefault = "false";
			string ordersEnabled = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.OrdersEnabled, ordersEnabledDefault);

			return new OrdersConfiguration
			{
				Enabled = ConfigurationConstants.FromBooleanDbValue(ordersEnabled),
			};
		}

		private static SearchAutomaticallyConfiguration ToSearchConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			const string searchEnabledDefault = "false";
			string searchEnabled = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.SearchAutomaticallyEnabled, searchEnabledDefault);

			return new SearchAutomaticallyConfiguration
			{
				Enabled = ConfigurationConstants.FromBooleanDbValue(searchEnabled),
			};
		}

		private static ProgressNotesConfiguration ToProgressNotesConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			const string progressNotesEnabledDefault = "false";
			string progressNotesEnabled = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.ProgressNotesEnabled, progressNotesEnabledDefault);

			return new ProgressNotesConfiguration
			{
				Enabled = ConfigurationConstants.FromBooleanDbValue(progressNotesEnabled),
			};
		}

		private static MessagesConfiguration ToMessagesConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			const string messagesEnabledDefault = "false";
			string messagesEnabled = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.MessagesEnabled, messagesEnabledDefault);

			return new MessagesConfiguration
			{
				Enabled = ConfigurationConstants.FromBooleanDbValue(messagesEnabled),
			};
		}

		/// <summary>
		/// Despite its name, the local constant holds the default text "false", not the current
		/// setting. The stored value is read into enabled.
		/// </summary>
		private static ImageReplicationConfiguration ToImageReplicationConfiguration(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			const string imageReplicationEnabled = "false";
			string enabled = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.ImageReplicationEnabled, imageReplicationEnabled);

			return new ImageReplicationConfiguration
			{
				Enabled = ConfigurationConstants.FromBooleanDbValue(enabled),
			};
		}

		/// <summary>
		/// Unlike its neighbours this converter is public, so it can be called from outside the
		/// class. It still takes the same row list and defaults to "false".
		/// </summary>
		public static AboutScreenConfiguration ToAboutScreenConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			const string showDatabaseVersionDefault = "false";
			string showDatabaseVersion = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.AboutShowDatabaseVersion, showDatabaseVersionDefault);

			return new AboutScreenConfiguration
			{
				ShowDatabaseVersion = ConfigurationConstants.FromBooleanDbValue(showDatabaseVersion),
			};
		}

		/// <summary>
		/// The local named progressNotesEnabled actually holds the copy-assessment-notes value. It
		/// is read from the CopyAssessmentNotesEnabled key, not the progress notes key.
		/// </summary>
		private static CopyAssessmentNotesConfiguration ToCopyAssessmentNotesConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			const string copyAssessmentNotesEnabledDefault = "false";
			string progressNotesEnabled = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.CopyAssessmentNotesEnabled, copyAssessmentNotesEnabledDefault);

			return new CopyAssessmentNotesConfiguration
			{
				Enabled = ConfigurationConstants.FromBooleanDbValue(progressNotesEnabled),
			};
		}

		/// <summary>
		/// A missing row means captures from non-mobile browsers are not allowed, because the
		/// default text is "false".
		/// </summary>
		private static MobileCaptureConfiguration ToMobileCaptureConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			const string allowCapturesFromNonMobileBrowsersDefault = "false";
			string allowCapturesFromNonMobileBrowsers = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.AllowCapturesFromNonMobileBrowsers, allowCapturesFromNonMobileBrowsersDefault);

			return new MobileCaptureConfiguration
			{
				AllowCapturesFromNonMobileBrowsers = ConfigurationConstants.FromBooleanDbValue(allowCapturesFromNonMobileBrowsers),
			};
		}

		/// <summary>
		/// These values are read typed, as double or int, from the rows, each with its own inline
		/// default. Unlike the JPEG quality in the Mobile 2D and Mobile 3D converters, no range
		/// check is applied afterwards.
		/// </summary>
		private static SilhouetteMobileConfiguration ToSilhouetteMobileConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			const double defaultFiducialLimitUvMax = 0.2356;
			var fiducialDetectionLimitUVMax = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.MobileFiducialDetectionLimitUvMax, defaultFiducialLimitUvMax);

			const double defaultFiducialLimitUvMin = 0.0124;
			var fiducialDetectionLimitUVMin = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.MobileFiducialDetectionLimitUvMin, defaultFiducialLimitUvMin);

			// The default of 8,000,000 pixels is the same for the 2D upload and the reference
			// image limit, but each reads a separate key, so the two can be set differently.
			const int defaultUpload2DImageResizeMaxPixelCount = 8_000_000;
			var upload2DImageResizeMaxPixelCount = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.MobileUpload2DImageResizeMaxPixelCount, defaultUpload2DImageResizeMaxPixelCount);

			const int defaultUpload2DJpegQuality = 90;
			var upload2DJpegQuality = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.MobileUpload2DJpegQuality, defaultUpload2DJpegQuality);

			const int defaultUploadReferenceImageResizeMaxPixelCount = 8_000_000;
			var uploadReferenceImageResizeMaxPixelCount = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.MobileUploadReferenceImageResizeMaxPixelCount, defaultUploadReferenceImageResizeMaxPixelCount);

			return new SilhouetteMobileConfiguration
			{
				FiducialDetectionLimitUVMax = fiducialDetectionLimitUVMax,
				FiducialDetectionLimitUVMin = fiducialDetectionLimitUVMin,
				Upload2DImageResizeMaxPixelCount = upload2DImageResizeMaxPixelCount,
				Upload2DJpegQuality = upload2DJpegQuality,
				UploadReferenceImageResizeMaxPixelCount = uploadReferenceImageResizeMaxPixelCount,
			};
		}

		/// <summary>
		/// Numeric values come from two paths here. The resize limits are nullable with no default,
		/// so an absent key stays null, while the fiducial limits fall back to fixed doubles.
		/// </summary>
		private static Mobile2DConfiguration ToMobile2DConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			// No default is passed for the nullable reads, so the converter leaves them null when
			// the key is absent and does not substitute a number.
			var uploadImageResizeClientSizeThreshold = configurations.GetConfigurationValue<int?>(ConfigurationConstants.ConfigurationName.Mobile2DUploadImageResizeClientSizeThreshold);
			var uploadImageResizeMaxPixelCount = configurations.GetConfigurationValue<int?>(ConfigurationConstants.ConfigurationName.Mobile2DUploadImageResizeMaxPixelCount);

			const double defaultFiducialLimitUvMax = 0.2356;
			var fiducialDetectionLimitUVMax = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.Mobile2DFiducialDetectionLimitUvMax, defaultFiducialLimitUvMax);
			const double defaultFiducialLimitUvMin = 0.0124;
			var fiducialDetectionLimitUVMin = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.Mobile2DFiducialDetectionLimitUvMin, defaultFiducialLimitUvMin);

			const string jpegQualityDefaultString = "90";
			var jpegQualityString = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.Mobile2DJpegQuality, jpegQualityDefaultString);
			// JPEG quality is read as text and parsed here rather than read typed, so bad text
			// falls back below instead of failing.
			var jpegQualityConverted = int.TryParse(jpegQualityString, out var jpegQuality);
			// Any parse failure or value outside 0 to 100 resets quality to 90. For example, "abc"
			// gives 90, "150" gives 90, "75" gives 75 and "0" stays 0. The same rule is repeated
			// for Mobile 3D and Image SDR.
			if (!jpegQualityConverted || jpegQuality < 0 || jpegQuality > 100)
			{
				jpegQuality = 90;
			}

			return new Mobile2DConfiguration
			{
				UploadImageResizeClientSizeThreshold = uploadImageResizeClientSizeThreshold,
				UploadImageResizeMaxPixelCount = uploadImageResizeMaxPixelCount,
				FiducialDetectionLimitUVMin = fiducialDetectionLimitUVMin,
				FiducialDetectionLimitUVMax = fiducialDetectionLimitUVMax,
				JpegQuality = jpegQuality
			};
		}

		/// <summary>
		/// This combines stored settings with certificate state. Strings default to empty,
		/// identifiers and resize limits to null, the cleanup flags to "true", and the day counts
		/// to 90 and 7 before limiting.
		/// </summary>
		private static Mobile3DConfiguration ToMobile3DConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations, IReadOnlyList<Silhouette.DataAccess.Domain.AuthenticationCertificate> currentCertificates)
		{
			var uploadImageResizeClientSizeThreshold = configurations.GetConfigurationValue<int?>(ConfigurationConstants.ConfigurationName.Mobile3DUploadImageResizeClientSizeThreshold);
			var uploadImageResizePrimaryMaxPixelCount = configurations.GetConfigurationValue<int?>(ConfigurationConstants.ConfigurationName.Mobile3DUploadImageResizePrimaryMaxPixelCount);
			var uploadImageResizeSecondaryMaxPixelCount = configurations.GetConfigurationValue<int?>(ConfigurationConstants.ConfigurationName.Mobile3DUploadImageResizeSecondaryMaxPixelCount);
			// The service URL, token scope and authority default to empty strings, so callers see
			// "" rather than null when these keys are not configured.
			var processingServiceUrl = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.Mobile3DProcessingServiceBaseUrl, "");
			var tokenScope = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.Mobile3DProcessingServiceTokenScope, "");
			var authorityUrl = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.Mobile3DProcessingServiceAuthorityUrl, "");
			// The client ID is read as a nullable Guid with no default, so an unset key gives
			// null.
			var clientId = configurations.GetConfigurationValue<Guid?>(ConfigurationConstants.ConfigurationName.Mobile3DProcessingServiceClientId);

			// Cleanup defaults to enabled. A missing row reads as "true", unlike most flags in
			// this class, which default to "false".
			var jpegFileRemovalEnabled = ConfigurationConstants.FromBooleanDbValue(
				configurations.GetConfigurationValue(
					ConfigurationConstants.ConfigurationName.Mobile3DCleanupJpegEnabled,
                    "true"));
            // The stored day count defaults to 90 and is then limited with the min and max
            // constants, so a stored 3 is reported as 7 and a stored 1000 as 365.
            var jpegFileRemovalDays = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.Mobile3DCleanupJpegRemovalDays, 90).Clamp(Mobile3DJpegFileRemovalMinDays, Mobile3DJpegFileRemovalMaxDays);
            var outputFileRemovalEnabled = ConfigurationConstants.FromBooleanDbValue(
                configurations.GetConfigurationValue(
                    ConfigurationConstants.ConfigurationName.Mobile3DCleanupOutputEnabled,
                    "true"));
            // Output cleanup defaults to 7 days, which is already the lower limit, so a missing
            // row gives exactly 7.
            var outputFileRemovalDays = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.Mobile3DCleanupOutputRemovalDays, 7).Clamp(Mobile3DOutputFileRemovalMinDays, Mobile3DOutputFileRemovalMaxDays);
            // Alert settings are read typed: a bool defaulting to false, and a nullable Guid that
            // stays null when no group is stored.
            var certificateExpiryAlertEmailEnabled = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.Mobile3DCertificateExpiryAlertEmailEnabled, false);
			var certificateExpiryAlertEmailGroup = configurations.GetConfigurationValue<Guid?>(ConfigurationConstants.ConfigurationName.Mobile3DCertificateExpiryAlertEmailGroup);

			// JPEG quality follows the same parse-and-range rule as Mobile 2D: invalid or
			// out-of-range text becomes 90.
			const string jpegQualityDefaultString = "90";
			var jpegQualityString = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.Mobile3DJpegQuality, jpegQualityDefaultString);
			var jpegQualityConverted = int.TryParse(jpegQualityString, out var jpegQuality);
			if (!jpegQualityConverted || jpegQuality < 0 || jpegQuality > 100)
			{
				jpegQuality = 90;
			}

			// The first certificate in the Active state and the first in the Pending state are
			// taken. If there is none of a state, FirstOrDefault gives null and
			// ToAuthenticationCertificate passes null through, so that slot is empty.
			return new Mobile3DConfiguration
			{
				UploadImageResizeClientSizeThreshold = uploadImageResizeClientSizeThreshold,
				UploadImageResizePrimaryMaxPixelCount = uploadImageResizePrimaryMaxPixelCount,
				UploadImageResizeSecondaryMaxPixelCount = uploadImageResizeSecondaryMaxPixelCount,
				ProcessingServiceUrl = processingServiceUrl,
				TokenScope = tokenScope,
				AuthorityUrl = authorityUrl,
				ClientId = clientId,
				ActiveCertificate = ToAuthenticationCertificate(currentCertificates.FirstOrDefault(x => x.State == CertificateState.Active)),
				PendingCertificate = ToAuthenticationCertificate(currentCertificates.FirstOrDefault(x => x.State == CertificateState.Pending)),
				JpegFileRemovalEnabled = jpegFileRemovalEnabled,
				JpegFileRemovalDays = jpegFileRemovalDays,
				OutputFileRemovalEnabled = outputFileRemovalEnabled,
				OutputFileRemovalDays = outputFileRemovalDays,
				JpegQuality = jpegQuality,
                CertificateExpiryAlertEmailEnabled = certificateExpiryAlertEmailEnabled,
                CertificateExpiryAlertEmailGroup = certificateExpiryAlertEmailGroup
            };
		}

		/// <summary>
		/// This copies the certificate fields into the API model. Null in gives null out, which
		/// keeps an absent active or pending certificate as null in the DTO.
		/// </summary>
		private static AuthenticationCertificate ToAuthenticationCertificate(Silhouette.DataAccess.Domain.AuthenticationCertificate certificate)
		{
			if (certificate == null)
			{
				return null;
			}

			return new AuthenticationCertificate
			{
				Id = certificate.Id,
				Expiry = certificate.Expiry,
				IssuedAt = certificate.IssuedAt,
				State = certificate.State,
				Subject = certificate.Subject,
				Thumbprint = certificate.Thumbprint,
				IsExpired = certificate.IsExpired,
			};
		}

		/// <summary>
		/// The stored timeout is parsed as text. An empty or non-numeric value falls back to the
		/// default of 10 minutes, while any integer, even zero or negative, is used as it is. For
		/// example, "" gives 10 and "30" gives 30.
		/// </summary>
		private static PatternHidingConfiguration ToPatternHidingConfigurationDto(
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			var centralIdleSessionTimeoutMinutesString =
				configurations.GetConfigurationValue(
					ConfigurationConstants.ConfigurationName.PatternHidingTimeoutMinutes, "");
			// The TryParse result decides between the parsed value and the default, because
			// timeout is 0 after a failed parse and would otherwise be used.
			var parseResult = int.TryParse(centralIdleSessionTimeoutMinutesString,
				out var timeout);

			return new PatternHidingConfiguration
			{
				TimeoutMinutes = parseResult ? timeout : DefaultCentralIdleSessionTimeoutMinutes,
			};
		}

		/// <summary>
		/// The login section reuses the 10-minute default for the idle timeout and embeds the help
		/// URL and about-screen settings. Only the four login keys are written back by the matching
		/// ToConfigurationList.
		/// </summary>
		private static LoginConfiguration ToLoginConfigurationDto(
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			var centralIdleSessionTimeoutMinutesString =
				configurations.GetConfigurationValue(
					ConfigurationConstants.ConfigurationName.LoginCentralIdleSessionTimeoutMinutes, "");
			var parseResult = int.TryParse(centralIdleSessionTimeoutMinutesString,
				out var timeout);

			var maxOfflineTimeString = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.LoginConnectMaximumOfflineTime, "");
			// The parse result is ignored, so missing or non-numeric text gives a maximum offline
			// time of 0 rather than a default.
			int.TryParse(maxOfflineTimeString, out var maxOfflineTime);

			return new LoginConfiguration
			{
				SilhouetteConnectMaximumOfflineTime = maxOfflineTime,
				CentralIdleSessionTimeoutMinutes = parseResult ? timeout : DefaultCentralIdleSessionTimeoutMinutes,
				ProductIdentification = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.LoginProductIdentification, ""),
				LoginBanner = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.LoginScreenBannerText, ""),
				HelpUrl = ToHelpUrlDto(configurations),
				AboutScreen = new AboutScreenConfiguration
				{
					ShowDatabaseVersion = ConfigurationConstants.FromBooleanDbValue(configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.AboutShowDatabaseVersion, "")),
				},
			};
		}

		/// <summary>
		/// The external-user signing flag is read typed with a default of false, and the title and
		/// description default to empty strings.
		/// </summary>
		private static ESignatureConfiguration ToESignatureDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			return new ESignatureConfiguration()
			{
				AllowExternalUsers = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.AllowExternalUsersSignNotes, false),
				InfoTitle = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.ExternalUsersSignNotesInfoTitle, ""),
				InfoDescription = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.ExternalUsersSignNotesInfoDescription, "")
			};
		}
		
		/// <summary>
		/// No default is passed, so the filter is whatever GetConfigurationValue&lt;string&gt;
		/// yields for an absent key.
		/// </summary>
		private static AssessmentFilterConfiguration ToAssessmentFilterDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			return new AssessmentFilterConfiguration()
			{
				AssessmentFilter = configurations.GetConfigurationValue<string>(ConfigurationConstants.ConfigurationName.AssessmentFilter)
			};
		}

		/// <summary>
		/// Day counts are read as text with a default of "90" and parsed with int.Parse. Stored
		/// text that is not an integer throws FormatException, and a value too large throws
		/// OverflowException, and either failure stops the whole DTO conversion.
		/// </summary>
		private static SynchronizationConfiguration ToSynchronizationConfigurationDto(
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			// Both day counts default to 90, and "include inactive wounds" defaults to "false"
			// while "always download baseline" defaults to "true". A missing row therefore gives
			// 90, 90, false and true.
			string daysForDownloadNonPinned = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.DaysForDownloadNonPinnedPatientImages, "90");
			string daysForDownloadPinned = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.DaysForDownloadPinnedPatientImages, "90");
			string includeInactiveWounds = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.DownloadImagesForInactiveWounds, "false");
			string alwaysDownloadBaselineImages = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.AlwaysDownloadBaselineImages, "true");

			// The custom upgrade message flag has an empty default, so with no row its value
			// depends on how FromBooleanDbValue treats "".
			return new SynchronizationConfiguration
			{
				CustomUpgradeMessageEnabled = ConfigurationConstants.FromBooleanDbValue(configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.CustomUpgradeMessageEnabled, "")),
				CustomUpgradeMessage = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.CustomUpgradeMessage, ""),
				DaysForDownloadNonPinnedPatientImages = int.Parse(daysForDownloadNonPinned),
				DaysForDownloadPinnedPatientImages = int.Parse(daysForDownloadPinned),
				DownloadImagesForInactiveWounds = ConfigurationConstants.FromBooleanDbValue(includeInactiveWounds),
				AlwaysDownloadBaselineImages = ConfigurationConstants.FromBooleanDbValue(alwaysDownloadBaselineImages)
			};
		}

		/// <summary>
		/// Detection is off by default, and the method defaults to Simple. The method is read typed
		/// as the enum, which pairs with ToString when it is written back.
		/// </summary>
		private static AutomaticBoundaryDetectionConfiguration ToAutomaticBoundaryDetectionDto(
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			string enabled = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.AutomaticBoundaryDetectionEnabled, "false");
			ConfigurationConstants.BoundaryDetectionMethod method = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.AutomaticBoundaryDetectionMethod, ConfigurationConstants.BoundaryDetectionMethod.Simple);

			var dto = new AutomaticBoundaryDetectionConfiguration()
			{
				Enabled = ConfigurationConstants.FromBooleanDbValue(enabled),
				BoundaryDetectionMethod = method
			};

			return dto;
		}

		/// <summary>
		/// Enabled is not stored. It is derived from whether the URL is non-empty, so for example
		/// "" gives Enabled false, and setting a URL is the only way to turn help on.
		/// </summary>
		private static HelpUrlConfiguration ToHelpUrlDto(
			IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			string url = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.HelpUrl, "");

			var dto = new HelpUrlConfiguration
			{
				Enabled = !string.IsNullOrEmpty(url),
				Url = url
			};

			return dto;
		}

		/// <summary>
		/// The barcode setting is enabled exactly when a regular expression is stored. The
		/// replacement text is carried along but does not affect Enabled.
		/// </summary>
		private static BarcodeConfiguration ToBarcodeRegularExpressionDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			string regularExpression = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.RegularExpression, "");
			string regularExpressionReplacement = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.RegularExpressionReplacement, "");

			var dto = new BarcodeConfiguration
			{
				Enabled = !string.IsNullOrEmpty(regularExpression),
				RegularExpression = regularExpression,
				RegularExpressionReplacement = regularExpressionReplacement
			};

			return dto;
		}

		/// <summary>
		/// Three numbers are parsed from text, each with its own fallback: max pixels 10,000,000,
		/// client resize minimum 3,000,000, and JPEG quality 90 using the 0 to 100 rule.
		/// </summary>
		private static ImageSdrConfiguration ToImageSdrConfigurationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			var imageMaxPixelCountString = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.ImageSdrMaxPixelCount, "");
			// Only parse success matters for the pixel limit, so any integer, including 0 or a
			// negative, is used as stored.
			var maxPixelCountResult = int.TryParse(imageMaxPixelCountString, out var imageMaxPixelCount);

			var imageClientResizeString = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.ImageSdrPerformClientResize, "false");
			var clientResize = ConfigurationConstants.FromBooleanDbValue(imageClientResizeString);

			var imageSdrClientResizeMinString = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.ImageSdrClientMinPixels, "");
			// The client resize minimum follows the same rule: if it parses it is used, and
			// otherwise it falls back to 3,000,000.
			var clientResizeMinSizeResult = int.TryParse(imageSdrClientResizeMinString, out var imageSdrClientResizeMin);
			
			const string jpegQualityDefaultString = "90";
			var jpegQualityString = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.ImageSdrJpegQuality, jpegQualityDefaultString);
			var jpegQualityConverted = int.TryParse(jpegQualityString, out var jpegQuality);
			if (!jpegQualityConverted || jpegQuality < 0 || jpegQuality > 100)
			{
				jpegQuality = 90;
			}

			// Each ternary picks the parsed value only when its TryParse succeeded, because a
			// failed TryParse leaves 0 in the out variable.
			var dto = new ImageSdrConfiguration
			{
				MaxPixelCount = maxPixelCountResult ? imageMaxPixelCount : 10000000,
				ClientResize = clientResize,
				JpegQuality = jpegQuality,
				ClientResizeMinSize = clientResizeMinSizeResult ? imageSdrClientResizeMin : 3000000,
			};

			return dto;
		}
		
		/// <summary>
		/// The integration converter decrypts the stored password into the DTO and reports whether
		/// a password is stored at all. Host port becomes null when the stored text does not parse,
		/// and the auth type text is mapped through MapAuthType, the same helper used when writing.
		/// </summary>
		private static IntegrationConfiguration ToIntegrationDto(IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> configurations)
		{
			const string enabledDefault = "false";
			string enabled = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.IntegrationEnabled,
				enabledDefault);

			var hostPortString = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.IntegrationHostPort, "");
			// A failed parse turns into a null HostPort rather than 0, so "" or "abc" gives null
			// and "8080" gives 8080.
			var hostPort = int.TryParse(hostPortString, out var hostPortResult);

			const string authorizationTypeDefault = "none";
			// Auth type defaults to "none" before mapping, so a missing row maps from that text.
			string authorizationType = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.IntegrationAuthType, authorizationTypeDefault);

			const string basicPasswordDefault = ""; // Not configured is a valid option
			string authorizationBasicPassword =
				configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.IntegrationAuthBasicPassword,
					basicPasswordDefault);
			// Decryption is attempted only for a non-empty stored value, so an empty or missing
			// password never reaches DecryptString.
			bool authorizationBasicPasswordHasBeenSet = !string.IsNullOrEmpty(authorizationBasicPassword);
			string authorizationBasicPasswordDecrypted = authorizationBasicPasswordHasBeenSet
				? TwoWayStringEncryption.DecryptString(authorizationBasicPassword)
				: string.Empty; // Empty if not set which will not work if used for authentication

			// Create-on-update defaults to disabled when the row is missing.
			var createOnUpdateIfNotFound = ConfigurationConstants.FromBooleanDbValue(
				configurations.GetConfigurationValue(
					ConfigurationConstants.ConfigurationName.IntegrationCreateOnUpdateIfNotFound, "false"));

			// The DTO carries both the decrypted password and the flag. Callers that expose it
			// clear the password field but keep the flag.
			var dto = new IntegrationConfiguration
			{
				Enabled = ConfigurationConstants.FromBooleanDbValue(enabled),
				HostUrl = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.IntegrationHostUrl, ""),
				HostPort = hostPort ? hostPortResult : (int?) null,
				AuthorizationType = ConfigurationConstants.MapAuthType(authorizationType),
				AuthorizationBasicUsername = configurations.GetConfigurationValue(ConfigurationConstants.ConfigurationName.IntegrationAuthBasicUsername, ""),
				AuthorizationBasicPasswordHasBeenSet = authorizationBasicPasswordHasBeenSet,
				AuthorizationBasicPassword = authorizationBasicPasswordDecrypted,
				CreateOnUpdateIfNotFound = createOnUpdateIfNotFound
			};
			return dto;
		}
		#endregion Domain model to ConfigurationDto conversion methods


		#region ConfigurationDto to domain model conversion methods
		/// <summary>
		/// Only sections that are not null contribute rows, and they are appended in this fixed
		/// order, which is also the order Update writes them. Sections missing from this list are
		/// never stored by Update.
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(ConfigurationDto configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>();

			if (configuration.AutomaticBoundaryDetection != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.AutomaticBoundaryDetection));
			}

			if (configuration.HelpUrl != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.HelpUrl));
			}
			
			if (configuration.Integration != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.Integration));
			}

			if (configuration.Orders != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.Orders));
			}

			if (configuration.ProgressNotes != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.ProgressNotes));
			}

			if (configuration.Messages != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.Messages));
			}

			if (configuration.AboutScreen != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.AboutScreen));
			}

			if (configuration.CopyAssessmentNotes != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.CopyAssessmentNotes));
			}

			if (configuration.SearchAutomatically != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.SearchAutomatically));
			}

			if (configuration.PatternHiding != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.PatternHiding));
			}

			if (configuration.Login != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.Login));
			}

			if (configuration.MobileCapture != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.MobileCapture));
			}

			if (configuration.Mobile3D != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.Mobile3D));
			}

			if (configuration.Synchronization != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.Synchronization));
			}

			if (configuration.ImageReplication != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.ImageReplication));
			}

			if (configuration.BarcodeRegularExpression != null)
			{
				configurationItems.AddRange(ToConfigurationList(configuration.BarcodeRegularExpression));
			}

			// The list may be empty when every section is null, in which case Update writes
			// nothing and only re-reads.
			return configurationItems;
		}

		/// <summary>
		/// The method is stored as the enum name through ToString, which is the form
		/// ToAutomaticBoundaryDetectionDto reads back.
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(AutomaticBoundaryDetectionConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.AutomaticBoundaryDetectionEnabled, configuration.Enabled),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.AutomaticBoundaryDetectionMethod, configuration.BoundaryDetectionMethod.ToString()),
			};

			return configurationItems;
		}

		/// <summary>
		/// Each single-flag section becomes one row keyed by its constant name, and CreateNew
		/// receives the bool directly.
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(OrdersConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(
					ConfigurationConstants.ConfigurationName.OrdersEnabled, configuration.Enabled),
			};

			return configurationItems;
		}

		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(
			SearchAutomaticallyConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(
					ConfigurationConstants.ConfigurationName.SearchAutomaticallyEnabled, configuration.Enabled),
			};

			return configurationItems;
		}

		/// <summary>
		/// Only the expression and its replacement are written. Enabled is left out because the
		/// reader derives it from whether an expression is present.
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(
			BarcodeConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.RegularExpression, configuration.RegularExpression),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.RegularExpressionReplacement, configuration.RegularExpressionReplacement),
			};
			return configurationItems;
		}

		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(ProgressNotesConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(
					ConfigurationConstants.ConfigurationName.ProgressNotesEnabled, configuration.Enabled),
			};

			return configurationItems;
		}

		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(MessagesConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(
					ConfigurationConstants.ConfigurationName.MessagesEnabled, configuration.Enabled),
			};

			return configurationItems;
		}

		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(AboutScreenConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(
					ConfigurationConstants.ConfigurationName.AboutShowDatabaseVersion, configuration.ShowDatabaseVersion),
			};

			return configurationItems;
		}

		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(CopyAssessmentNotesConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(
					ConfigurationConstants.ConfigurationName.CopyAssessmentNotesEnabled, configuration.Enabled),
			};

			return configurationItems;
		}

		/// <summary>
		/// The timeout is written as an int, and an empty or invalid stored value is only caught on
		/// read by the 10-minute fallback.
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(
			PatternHidingConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(
					ConfigurationConstants.ConfigurationName.PatternHidingTimeoutMinutes, configuration.TimeoutMinutes),
			};

			return configurationItems;
		}

		/// <summary>
		/// The non-secret fields are always written, including a null HostPort. The password row is
		/// added only under the condition below, and the auth type is mapped back to its stored
		/// text form.
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(IntegrationConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.IntegrationEnabled, configuration.Enabled),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.IntegrationHostUrl, configuration.HostUrl),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.IntegrationHostPort, configuration.HostPort),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.IntegrationAuthType, ConfigurationConstants.MapAuthType(configuration.AuthorizationType)),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.IntegrationAuthBasicUsername, configuration.AuthorizationBasicUsername),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.IntegrationCreateOnUpdateIfNotFound, configuration.CreateOnUpdateIfNotFound),
			};

			// For example, a new password "x" is encrypted and stored. An empty password with
			// HasBeenSet false writes an encrypted empty value. An empty password with HasBeenSet
			// true adds no row, so the stored password is kept, which matches the blank password
			// returned by GetAll and Update.
			string password = configuration.AuthorizationBasicPassword;
			if (!string.IsNullOrEmpty(password) || !configuration.AuthorizationBasicPasswordHasBeenSet)
			{
				// If the password is null or empty, and has not yet been set (not overridden), we add it to the list blank. 
				// This is only likely to happen during fresh installations before either an update/insert into SilhouetteConfiguration
				// table to overwrite the password placeholder.
				//
				// If the hash has been set but the password is empty, we do not add it to the list so that the current value is not
				// overwritten with a blank value.
				configurationItems.Add(
					Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.IntegrationAuthBasicPassword, TwoWayStringEncryption.EncryptString(password)));
			}

			return configurationItems;
		}
		
		/// <summary>
		/// The four login keys are written from the DTO. The nested HelpUrl and AboutScreen objects
		/// on the login DTO are not stored through this method.
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(LoginConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.LoginConnectMaximumOfflineTime, configuration.SilhouetteConnectMaximumOfflineTime),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.LoginCentralIdleSessionTimeoutMinutes, configuration.CentralIdleSessionTimeoutMinutes),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.LoginProductIdentification, configuration.ProductIdentification),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.LoginScreenBannerText, configuration.LoginBanner),
			};
			return configurationItems;
		}

		/// <summary>
		/// All six synchronization values are written. The day counts are written as ints, which
		/// keeps them readable by the int.Parse in ToSynchronizationConfigurationDto.
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(SynchronizationConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.CustomUpgradeMessageEnabled, configuration.CustomUpgradeMessageEnabled),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.CustomUpgradeMessage, configuration.CustomUpgradeMessage),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.DaysForDownloadNonPinnedPatientImages, configuration.DaysForDownloadNonPinnedPatientImages),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.DaysForDownloadPinnedPatientImages, configuration.DaysForDownloadPinnedPatientImages),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.DownloadImagesForInactiveWounds, configuration.DownloadImagesForInactiveWounds),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.AlwaysDownloadBaselineImages, configuration.AlwaysDownloadBaselineImages)
			};
			return configurationItems;
		}
		
		/// <summary>
		/// Only the URL is stored. Sending Enabled false with a non-empty URL still leaves help
		/// enabled on the next read.
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(HelpUrlConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.HelpUrl, configuration.Url)
			};

			return configurationItems;
		}

		/// <summary>
		/// One row with the browser capture flag, matching the single key read by
		/// ToMobileCaptureConfigurationDto.
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(MobileCaptureConfiguration configuration)
		{
			return new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.AllowCapturesFromNonMobileBrowsers, configuration.AllowCapturesFromNonMobileBrowsers),
			};
		}

		/// <summary>
		/// Day counts are limited again before storing, so an incoming 1 is saved as 7 and 500 as
		/// 365, even if validation allowed them. Resize limits, JPEG quality and certificates are
		/// not part of this list.
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(Mobile3DConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.Mobile3DProcessingServiceBaseUrl, configuration.ProcessingServiceUrl),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.Mobile3DProcessingServiceTokenScope, configuration.TokenScope),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.Mobile3DProcessingServiceAuthorityUrl, configuration.AuthorityUrl),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.Mobile3DProcessingServiceClientId, configuration.ClientId),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.Mobile3DCleanupJpegEnabled, configuration.JpegFileRemovalEnabled),
                Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.Mobile3DCleanupJpegRemovalDays, configuration.JpegFileRemovalDays.Clamp(Mobile3DJpegFileRemovalMinDays, Mobile3DJpegFileRemovalMaxDays)),
                Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.Mobile3DCleanupOutputEnabled, configuration.OutputFileRemovalEnabled),
                Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.Mobile3DCleanupOutputRemovalDays, configuration.OutputFileRemovalDays.Clamp(Mobile3DOutputFileRemovalMinDays, Mobile3DOutputFileRemovalMaxDays)),
                Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.Mobile3DCertificateExpiryAlertEmailEnabled, configuration.CertificateExpiryAlertEmailEnabled),
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.Mobile3DCertificateExpiryAlertEmailGroup, configuration.CertificateExpiryAlertEmailGroup),
			};

			return configurationItems;
		}
		
		/// <summary>
		/// One row with the replication flag, which ToImageReplicationConfiguration reads back with
		/// a default of "false".
		/// </summary>
		private static IReadOnlyList<Silhouette.DataAccess.Domain.Configuration> ToConfigurationList(ImageReplicationConfiguration configuration)
		{
			var configurationItems = new List<Silhouette.DataAccess.Domain.Configuration>
			{
				Silhouette.DataAccess.Domain.Configuration.CreateNew(ConfigurationConstants.ConfigurationName.ImageReplicationEnabled, configuration.Enabled)
			};

			return configurationItems;
		}


		#endregion ConfigurationDto to domain model conversion methods
	}
}
