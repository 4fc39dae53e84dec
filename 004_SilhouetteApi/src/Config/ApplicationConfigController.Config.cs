using System;
using System.Linq;
using System.Security.Claims;
using Silhouette.Api.Admin.Configuration;
using Silhouette.Common.OperationHandling;
using Silhouette.Shared;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Config
{
	public partial class ApplicationConfigController
	{
		/// <summary>
		/// Gathers the application config for the signed-in user. A configuration section the
		/// backend does not hold is answered with a validation error (400).
		/// </summary>
		private IOperationResult<ApplicationConfigDto> GetApplicationConfig()
		{
			ClaimsPrincipal principal = this.claimsPrincipalProvider.CurrentClaimsPrincipal;
			Guid? staffUserId = principal.GetStaffUserId();
			// Without a staff user id the request is refused before any configuration is read.
			if (!staffUserId.HasValue)
			{
				return OperationResult<ApplicationConfigDto>.Error(OperationStatus.Unauthorized);
			}

			var configurationResult = this.configurationService.GetAll();
			if (!configurationResult.Success)
			{
				// A failed read passes its own status and errors through unchanged.
				return OperationResult<ApplicationConfigDto>.Error(configurationResult.Status, configurationResult.Errors.ToArray());
			}

			ConfigurationDto configuration = configurationResult.Result;
			// Only the first missing section is reported, in the order ESignature, Orders, Login.
			// If Orders and Login are both null, the error names Orders.
			string missing = configuration.ESignature == null ? nameof(ConfigurationDto.ESignature)
				: configuration.Orders == null ? nameof(ConfigurationDto.Orders)
				: configuration.Login == null ? nameof(ConfigurationDto.Login)
				: null;
			if (missing != null)
			{
				Log.WarnFormat("The application configuration has no {0} section.", missing);
				return OperationResult<ApplicationConfigDto>.Error(OperationStatus.ValidationError, new OperationError(missing, $"The configuration has no {missing} section."));
			}

			// A principal with no user type gets clinical rights.
			UserType userType = principal.GetStaffUserType() ?? UserType.Clinical;

			// Reading configuration.Orders.Enabled below depends on the Orders check above.
			return OperationResult<ApplicationConfigDto>.Ok(new ApplicationConfigDto
			{
				IsConnect = this.applicationSettings.IsConnect(),
				License = this.licenseService.CurrentLicense,
				Settings = this.orgSettings,
				ConnectSettings = this.connectSettings,
				User = this.applicationConfigService.GetUserDetails(staffUserId.Value),
				Group = this.applicationConfigService.GetUserRights(staffUserId.Value, userType, configuration.Orders.Enabled),
				PatientIdentifierLabel = this.applicationConfigService.GetPatientIdentifierLabel(),
				SupportText = this.applicationSettings.SupportStatement,
				AssessmentType = this.applicationConfigService.GetAssessmentTypes(principal.GetClientId()),
				MaximumAgeOfExportedData = this.applicationSettings.MaximumAgeOfExportedDataInDays,
				HelpManualsUrl = configuration.HelpUrl.GetHelpUrl(),
				Orders = configuration.Orders,
				SearchAutomatically = configuration.SearchAutomatically,
				BarcodeRegularExpression = configuration.BarcodeRegularExpression,
				ProgressNotes = configuration.ProgressNotes,
				CopyAssessmentNotes = configuration.CopyAssessmentNotes,
				PatternHiding = configuration.PatternHiding,
				ImageSdr = configuration.ImageSdr,
				MobileCapture = configuration.MobileCapture,
				Mobile2D = configuration.Mobile2D,
				Mobile3D = configuration.Mobile3D,
				SilhouetteMobile = configuration.SilhouetteMobile,
				DataArchive = configuration.DataArchive,
				Login = configuration.Login,
				ESignature = configuration.ESignature,
				AssessmentFilter = configuration.AssessmentFilter,
				Messages = configuration.Messages,
				ImageReplication = configuration.ImageReplication,
			});
		}
	}
}
