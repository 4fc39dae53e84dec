/*
 * Serves the versioned application config endpoint and supplies the pieces it is built from. The
 * controller receives its settings and services by injection, and its Get action hands the result
 * of GetApplicationConfig to GenerateActionResult, which turns it into the HTTP response.
 * ApplicationConfigService reads the repositories: it picks the assessment types a client may use
 * by bit flags, looks up the staff user, and reduces their role rights to the granted ones, adding
 * the orders right under set conditions. ApplicationConfigDto, UserDto and UnitDto are plain data
 * shapes for the response.
 */
using System;
using System.Linq;
using System.Web.Http;

using log4net;

using Microsoft.Web.Http;

using Silhouette.Api.Admin.Configuration;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Admin.Role;
using Silhouette.Api.Security;
using Silhouette.Api.Wound;
using Silhouette.Common.OperationHandling;
using Silhouette.Api.AssessmentType;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using Silhouette.Shared.Settings;

namespace Silhouette.Api.Config
{
	[ApiVersion("4.0")]
	[RoutePrefix("v{version:apiVersion}/applicationconfig")]
	public partial class ApplicationConfigController : GaltetecApiController
	{
		private readonly OrganisationSettings orgSettings;
		private readonly IConnectSettings connectSettings;
		private readonly IApplicationSettings applicationSettings;
		private readonly ILicenseService licenseService;
		private readonly IWoundStateService woundStateService;
		private readonly IConfigurationService configurationService;
		private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
		private readonly IApplicationConfigService applicationConfigService;

		private static readonly ILog Log = LogManager.GetLogger(typeof(ApplicationConfigController));

		public ApplicationConfigController(OrganisationSettings settings, IConnectSettings connectSettings, IApplicationSettings applicationSettings,
			ILicenseService licenseService, IWoundStateService woundStateService, IConfigurationService configurationService, IClaimsPrincipalProvider claimsPrincipalProvider, IApplicationConfigService applicationConfigService)
		{
			// Every dependency is required: a null argument throws ArgumentNullException naming
			// it, so the fields are never null once the controller is built.
			this.orgSettings = settings ?? throw new ArgumentNullException(nameof(settings));
			this.connectSettings = connectSettings ?? throw new ArgumentNullException(nameof(connectSettings));
			this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
			this.licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
			this.woundStateService = woundStateService ?? throw new ArgumentNullException(nameof(woundStateService));
			this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
			this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
			this.applicationConfigService = applicationConfigService ?? throw new ArgumentNullException(nameof(applicationConfigService));
		}

		/// <summary>
		/// The Application config endpoint returns all the information required to sign, view, edit and administer assessments.
		/// </summary>
		/// <remarks>
		/// Access to this endpoint requires authentication. The application config request must match the backend configuration.
		/// For example, signing assessments requires the ESignature element to be present and enabled.
		/// If the configuration is missing an item. The endpoint will return a 400 error.
		/// </remarks>
		[HttpGet]
		[Route("")]
		public IHttpActionResult Get()
		{
			// GetApplicationConfig yields an operation result, and GenerateActionResult turns its
			// status and value into the IHttpActionResult that is sent back.
			var operation = this.GetApplicationConfig();

			return this.GenerateActionResult(operation);
		}
	}

	/// <summary>
	/// Reads repository data for the application config: assessment types per client, the patient
	/// identifier label, and a staff user's details and rights. The constructor requires each
	/// repository, service and mapper and throws on a null one.
	/// </summary>
	public class ApplicationConfigService : IApplicationConfigService
	{
		private readonly IStaffUserRepository staffUserRepository;
		private readonly IAssessmentRepository assessmentRepository;
		private readonly DataAccess.Domain.IPatientDemographicService patientDemographicService;
		private readonly IAssessmentTypeMapper assessmentTypeMapper;

		public ApplicationConfigService(IStaffUserRepository staffUserRepository, IAssessmentRepository assessmentRepository, DataAccess.Domain.IPatientDemographicService patientDemographicService, IAssessmentTypeMapper assessmentTypeMapper)
		{
			this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
			this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
			this.patientDemographicService = patientDemographicService ?? throw new ArgumentNullException(nameof(patientDemographicService));
			this.assessmentTypeMapper = assessmentTypeMapper ?? throw new ArgumentNullException(nameof(assessmentTypeMapper));
		}

		public AssessmentTypeDto[] GetAssessmentTypes(string clientId)
		{
			// The client's application right value acts as a bit mask that each assessment type's
			// ApplicationRights must fully contain.
			var applicationRightValueForClient = Silhouette.Api.AssessmentType.AssessmentTypeApplicationRightsHelper.GetByClientId(clientId);

			// Keeps active, non-system assessment type versions whose rights hold every bit of the
			// client's value, orders them by OrderIndex and maps them with image attributes. For a
			// client value of 4, a type with rights 6 passes (6 & 4 = 4) and one with rights 2 is
			// dropped (2 & 4 = 0); a client value of 0 lets every non-system type through.
			var assessmentTypeDtos = this.assessmentRepository.GetActiveAssessmentTypeVersions()
				.Where(at => at.AssessmentTypeType.IsSystemAssessmentType() == false)
				.Where(at => (at.ApplicationRights & applicationRightValueForClient) == applicationRightValueForClient)
				.OrderBy(at => at.OrderIndex)
				.Select(x => this.assessmentTypeMapper.Map(x, AssessmentTypeMapperOptions.ImageAttributes))
				.ToArray();

			return assessmentTypeDtos;
		}

		public string GetPatientIdentifierLabel()
		{
			return this.patientDemographicService.GetPatientIdLabel();
		}

		public UserDto GetUserDetails(Guid staffUserId)
		{
			// Unlike MapStaffUser, which maps null to null, a missing user is an error here; the
			// exception message treats the id as that of the authenticated user.
			var user = this.staffUserRepository.Get(staffUserId, false);
			if (user == null)
			{
				throw new InvalidOperationException("Unable to find currently authenticated user");
			}

			return MapStaffUser(user);
		}

		/// <summary>
		/// Builds the rights DTO from the user's info: each Map call lists the rights of one area
		/// and KeepGrantedOnly strips those not granted, so every list holds granted rights only.
		/// The allowed assessment type ids come straight from the repository.
		/// </summary>
		public StaffUserRightsDto GetUserRights(Guid staffUserId, UserType userType, bool ordersEnabled)
		{
			var userInfo = this.staffUserRepository.GetUserInfo(staffUserId);
			var assessmentTypeIds = this.staffUserRepository.GetAllowedAssessmentTypes(staffUserId);

			var staffUserRights = new StaffUserRightsDto
			{
				Type = userType,
				AdministrationRights = RoleMapper.KeepGrantedOnly(RoleMapper.MapAdministrationRights(userInfo)),
				AssessmentRights = RoleMapper.KeepGrantedOnly(RoleMapper.MapAssessmentRights(userInfo)),
				ImagingRights = RoleMapper.KeepGrantedOnly(RoleMapper.MapImagingRights(userInfo)),
				OrderRights = RoleMapper.KeepGrantedOnly(RoleMapper.MapOrderRights(userInfo)),
				PatientRights = RoleMapper.KeepGrantedOnly(RoleMapper.MapPatientRights(userInfo)),
				SilhouetteRights = RoleMapper.KeepGrantedOnly(RoleMapper.MapSilhouetteRights(userInfo)),
				UnitRights = RoleMapper.KeepGrantedOnly(RoleMapper.MapUnitRights(userInfo)),
				UsersRights = RoleMapper.KeepGrantedOnly(RoleMapper.MapUsersRights(userInfo)),
				WoundsRights = RoleMapper.KeepGrantedOnly(RoleMapper.MapWoundsRights(userInfo)),
				AssessmentTypeIds = assessmentTypeIds,
			};

			// The orders right is added only when orders are enabled, the user is Clinical and the
			// repository allows viewing orders. It is never added as not granted.
			var isViewingOrdersAllowed = ordersEnabled && userType == UserType.Clinical && this.staffUserRepository.CanViewOrders(staffUserId);
			// Because the condition short-circuits, CanViewOrders queries the repository only for
			// Clinical users when orders are enabled.
			if (isViewingOrdersAllowed)
			{
				// Appends to the SilhouetteRights list built above, so IsGranted is always true
				// here; Name and Value both come from the App_Silhouette_Orders enum member.
				staffUserRights.SilhouetteRights.Add(new RightDto
				{
					IsGranted = isViewingOrdersAllowed,
					Name = DataAccess.Domain.ProductRights.App_Silhouette_Orders.ToString(),
					Value = (int)DataAccess.Domain.ProductRights.App_Silhouette_Orders,
				});
			}

			return staffUserRights;
		}

		/// <summary>
		/// Maps a staff user to UserDto and returns null for null input; Name and SigningName both
		/// come from GetName, with false and true respectively.
		/// </summary>
		private static UserDto MapStaffUser(Silhouette.DataAccess.Domain.StaffUser staffUser)
		{
			if (staffUser == null)
			{
				return null;
			}

			return new UserDto
			{
				Id = staffUser.Id,
				Name = staffUser.GetName(false),
				EmailAddress = staffUser.Email,
				ExternalUser = staffUser.IsExternalUser,
				SigningName = staffUser.GetName(true),
			};
		}
	}

	public static class ApplicationSettingsExtensions
	{
		/// <summary>
		/// Throws for null settings; otherwise defers to the IsConnect extension on the settings'
		/// ApplicationMode.
		/// </summary>
		public static bool IsConnect(this IApplicationSettings applicationSettings)
		{
			if (applicationSettings == null)
			{
				throw new ArgumentNullException(nameof(applicationSettings));
			}

			return applicationSettings.ApplicationMode.IsConnect();
		}
	}

	/// <summary>
	/// Response shape for the application config: the license, the organisation and Connect
	/// settings, the user and their rights (held in Group), the assessment types, and one
	/// configuration object per feature area.
	/// </summary>
	public class ApplicationConfigDto
	{
		public bool IsConnect { get; set; }
		public LicenseDto License { get; set; }
		public OrganisationSettings Settings { get; set; }
		public IConnectSettings ConnectSettings { get; set; }
		public UserDto User { get; set; }
		public StaffUserRightsDto Group { get; set; }
		public string PatientIdentifierLabel { get; set; }
		public string SupportText { get; set; }
		public AssessmentTypeDto[] AssessmentType { get; set; }
		public int MaximumAgeOfExportedData { get; set; }
		public bool EnableZeroMeasurement { get; set; }
		public string HelpManualsUrl { get; set; }
		public OrdersConfiguration Orders { get; set; }
		public SearchAutomaticallyConfiguration SearchAutomatically { get; set; }
		public BarcodeConfiguration BarcodeRegularExpression { get; set; }
		public ProgressNotesConfiguration ProgressNotes { get; set; }
		public CopyAssessmentNotesConfiguration CopyAssessmentNotes { get; set; }
		public PatternHidingConfiguration PatternHiding { get; set; }
		public ImageSdrConfiguration ImageSdr { get; set; }
		public MobileCaptureConfiguration MobileCapture { get; set; }
		public Mobile2DConfiguration Mobile2D { get; set; }
		public Mobile3DConfiguration Mobile3D { get; set; }
		public SilhouetteMobileConfiguration SilhouetteMobile { get; set; }
		public DataArchiveConfiguration DataArchive { get; set; }
		public LoginConfiguration Login { get; set; }
		public ESignatureConfiguration ESignature { get; set; }
		public AssessmentFilterConfiguration AssessmentFilter { get; set; }
		public MessagesConfiguration Messages { get; set; }
		public ImageReplicationConfiguration ImageReplication { get; set; }
	}

	/// <summary>
	/// The staff user as sent to the client, filled by MapStaffUser from a StaffUser record.
	/// </summary>
	public class UserDto
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string EmailAddress { get; set; }
		public bool ExternalUser { get; set; }
		public string SigningName { get; set; }
	}

	public class UnitDto
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
	}
}
