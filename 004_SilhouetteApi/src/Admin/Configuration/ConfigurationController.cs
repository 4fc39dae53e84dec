/*
 * Exposes the version 4.0 admin configuration API and declares the DTOs it carries. Each GET
 * action reads one configuration section from IConfigurationService and passes the service result
 * straight to GenerateActionResult. Each PUT first rejects a missing body with a BadRequest
 * OperationResult and only then calls the matching update method. The 3D certificate actions work
 * as a chain: the stored Mobile3D configuration supplies the ClientId the certificate service
 * issues for, and a later GET by the certificate's id downloads it as a file. The remaining
 * classes are plain property bags for request and response bodies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Security.Authorization;
using Silhouette.Api.StructureFromMotion;
using Silhouette.Api.StructureFromMotion.SurfaceModellingAPI;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using static Silhouette.DataAccess.ConfigurationConstants;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin.Configuration
{
    /// <summary>
    /// Each action route is appended to this prefix, and the version segment must satisfy the
    /// apiVersion constraint for 4.0, giving paths such as v4.0/configuration/mobile3d.
    /// </summary>
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/configuration")]
    public class ConfigurationController : GaltetecApiController
    {
        /// <summary>
        /// The injected services are set once in the constructor and never reassigned, and each
        /// action uses one or two of them.
        /// </summary>
        private readonly IConfigurationService configurationService;
        private readonly IResetClientSecretService resetClientSecretService;
        private readonly ISfmJob sfmJob;
        private readonly IAuthenticationCertificateService authenticationCertificateService;

        public ConfigurationController(IConfigurationService configurationService,
            IResetClientSecretService resetClientSecretService,
            ISfmJob sfmJob, IAuthenticationCertificateService authenticationCertificateService)
        {
            // Each dependency is null-checked, so a missing registration fails when the controller
            // is built, with the parameter name in the exception, rather than later inside an
            // action.
            this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            this.resetClientSecretService = resetClientSecretService ?? throw new ArgumentNullException(nameof(resetClientSecretService));
            this.sfmJob = sfmJob ?? throw new ArgumentNullException(nameof(sfmJob));
            this.authenticationCertificateService = authenticationCertificateService ?? throw new ArgumentNullException(nameof(authenticationCertificateService));
        }

        #region Current controller end points:
        /// <summary>
        /// The GET actions carry no AuthorizeSilhouetteRights attribute, unlike the PUT and POST
        /// actions below, and this one returns every section in a single ConfigurationDto.
        /// </summary>
        [HttpGet]
        [Route("")]
        [ResponseType(typeof(ConfigurationDto))]
        public IHttpActionResult GetAll()
        {
            return GenerateActionResult(this.configurationService.GetAll());
        }

        /// <summary>
        /// The single-section reads mirror GetAll but return one section each, so a client can
        /// fetch, for example, only the boundary detection switch and method.
        /// </summary>
        [HttpGet]
        [Route("autoboundarydetection")]
        [ResponseType(typeof(AutomaticBoundaryDetectionConfiguration))]
        public IHttpActionResult GetAutomaticBoundaryDetectionConfiguration()
        {
            return GenerateActionResult(this.configurationService.GetAutomaticBoundaryDetectionConfiguration());
        }

        [HttpGet]
        [Route("helpurl")]
        [ResponseType(typeof(HelpUrlConfiguration))]
        public IHttpActionResult GetHelpUrlConfiguration()
        {
            return GenerateActionResult(this.configurationService.GetHelpUrlConfiguration());
        }

        [HttpGet]
        [Route("orders")]
        [ResponseType(typeof(OrdersConfiguration))]
        public IHttpActionResult GetOrdersConfiguration()
        {
            return GenerateActionResult(this.configurationService.GetOrdersConfiguration());
        }

        [HttpGet]
        [Route("mobile2d")]
        [ResponseType(typeof(Mobile2DConfiguration))]
        public IHttpActionResult GetMobile2DConfiguration()
        {
            return GenerateActionResult(this.configurationService.GetMobile2DConfiguration());
        }

        [HttpGet]
        [Route("mobilecapture")]
        [ResponseType(typeof(MobileCaptureConfiguration))]
        public IHttpActionResult GetMobileCaptureConfiguration()
        {
            return GenerateActionResult(this.configurationService.GetMobileCaptureConfiguration());
        }

        [HttpGet]
        [Route("mobile3d")]
        [ResponseType(typeof(Mobile3DConfiguration))]
        public IHttpActionResult GetMobile3DConfiguration()
        {
            return GenerateActionResult(this.configurationService.GetMobile3DConfiguration());
        }

        [HttpPut]
        [Route("mobile3d")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageSettings)]
        [ResponseType(typeof(Mobile3DConfiguration))]
        public IHttpActionResult PutMobile3DConfiguration([FromBody] Mobile3DConfiguration configuration)
        {
            // An empty body is answered with BadRequest before the service is reached, so
            // UpdateMobile3DConfiguration never receives null.
            if (configuration == null)
            {
                var operationResult = OperationResult.Error(OperationStatus.BadRequest,
                    new OperationError(nameof(ConfigurationDto),
                        "A SilhouetteCentral 3D configuration DTO must be provided."));
                return GenerateActionResult(operationResult);
            }

            // Validation and saving of the section happen in the service, and the controller
            // forwards whatever OperationResult comes back.
            return GenerateActionResult(configurationService.UpdateMobile3DConfiguration(configuration));
        }

        [HttpGet]
        [Route("mobile3d/ping")]
        [ResponseType(typeof(PingResult))]
        public async Task<IHttpActionResult> PingMobile3d()
        {
            // The connection test is awaited, and its PingResult is always wrapped in 200 OK; this
            // action never picks another status itself.
            var pingResult = await sfmJob.TestAzureServiceConnection();
            return Ok(pingResult);
        }
        
        /// <summary>
        /// Requires both the ManageSettings right and the 3D imaging licence. The
        /// certificate is issued for the ClientId already stored in the 3D configuration, not for
        /// one sent in the request.
        /// </summary>
        [HttpPost]
        [Route("mobile3d/certificate")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageSettings)]
        [AuthorizeLicensedResource(LicensedFeature.Imaging3D)]
        public IHttpActionResult GenerateAuthenticationCertificate()
        {
            // Because || short-circuits, Result is only read when Success is true. A failed read
            // and a stored null ClientId both end in the same 400 with one message.
            var configResult = configurationService.GetMobile3DConfiguration();
            if (!configResult.Success || !configResult.Result.ClientId
                .HasValue)
            {
                return BadRequest("SilhouetteCentral 3D client id must be provided.");
            }

            // The current request URI is passed along with the ClientId, and the service's
            // OperationResult is returned without further handling.
            var certificateResult = authenticationCertificateService.GenerateCertificate(Request.RequestUri,
                    configResult.Result.ClientId.Value);
            return GenerateActionResult(certificateResult);
        }
        
        [HttpGet]
        [Route("mobile3d/certificate/{id:guid}")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageSettings)]
        [AuthorizeLicensedResource(LicensedFeature.Imaging3D)]
        public HttpResponseMessage GetAuthenticationCertificate(Guid id)
        {
            // This action builds its HttpResponseMessage directly instead of using
            // GenerateActionResult, so NotFound has to be turned into an empty 404 by hand.
            var certificateResult = authenticationCertificateService.GetCertificateData(id);
            if (certificateResult.Status == OperationStatus.NotFound)
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            // The stored bytes are loaded as an X509Certificate2 and exported with
            // X509ContentType.Cert, which gives the DER-encoded certificate without a private key.
            // Export returns its own byte array, so the MemoryStream stays readable after the
            // using declaration disposes cert when the method returns.
            using var cert = new X509Certificate2(certificateResult.Result.Data);
            return GetResponseWithAttachment(new MemoryStream(cert.Export(X509ContentType.Cert)), certificateResult.Result.Filename);
        }

        /// <summary>
        /// This is the full-update path. A null body gets the same BadRequest as the 3D PUT;
        /// otherwise the whole DTO goes to configurationService.Update.
        /// </summary>
        [HttpPut]
        [Route("")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageSettings)]
        [ResponseType(typeof(IList<ConfigurationDto>))]
        public IHttpActionResult Put([FromBody] ConfigurationDto configuration)
        {
            if (configuration == null)
            {
                var operationResult = OperationResult.Error(OperationStatus.BadRequest,
                    new OperationError(nameof(ConfigurationDto),
                        "A Silhouette configuration DTO must be provided."));
                return GenerateActionResult(operationResult);
            }

            return GenerateActionResult(this.configurationService.Update(configuration));
        }

        /// <summary>
        /// This action shares the name Put with the one above; Web API tells them apart by route,
        /// and this one takes no body.
        /// </summary>
        [HttpPut]
        [Route("reset-integration-engine-secret")]
        [AuthorizeSilhouetteRights(OrganizationRights.ManageSettings)]
        [ResponseType(typeof(string))]
        public IHttpActionResult Put()
        {
            // The reset always targets the fixed client identifier "integration_engine". The
            // request cannot choose another client.
            var resetResult = this.resetClientSecretService.ResetSecret("integration_engine");

            return GenerateActionResult(resetResult);
        }
        #endregion
    }

    /// <summary>
    /// This groups every configuration section used by GetAll and the full Put. No section is
    /// initialised, so a section left out of a request body stays null.
    /// </summary>
    public class ConfigurationDto
    {
        public AutomaticBoundaryDetectionConfiguration AutomaticBoundaryDetection { get; set; }

        public HelpUrlConfiguration HelpUrl { get; set; }

        public IntegrationConfiguration Integration { get; set; }

        public OrdersConfiguration Orders { get; set; }

        public ProgressNotesConfiguration ProgressNotes { get; set; }

        public CopyAssessmentNotesConfiguration CopyAssessmentNotes { get; set; }

        public MessagesConfiguration Messages { get; set; }

        public AboutScreenConfiguration AboutScreen { get; set; }

        public SearchAutomaticallyConfiguration SearchAutomatically { get; set; }

        public BarcodeConfiguration BarcodeRegularExpression { get; set; }

        public PatternHidingConfiguration PatternHiding { get; set; }

        public ImageSdrConfiguration ImageSdr { get; set; }

        public MobileCaptureConfiguration MobileCapture { get; set; }

        public Mobile2DConfiguration Mobile2D { get; set; }

        public Mobile3DConfiguration Mobile3D { get; set; }

        public SilhouetteMobileConfiguration SilhouetteMobile{ get; set; }

        public DataArchiveConfiguration DataArchive { get; set; }

        public LoginConfiguration Login { get; set; }

        public SynchronizationConfiguration Synchronization { get; set; }

        public ESignatureConfiguration ESignature { get; set; }

        public AssessmentFilterConfiguration AssessmentFilter { get; set; }

        public ImageReplicationConfiguration ImageReplication { get; set; }
    }

    /// <summary>
    /// Enabled and BoundaryDetectionMethod are separate values, and this class does not check them
    /// against each other.
    /// </summary>
    public class AutomaticBoundaryDetectionConfiguration
    {
        public bool Enabled { get; set; }

        public BoundaryDetectionMethod BoundaryDetectionMethod { get; set; }
    }

    /// <summary>
    /// This class and the single-flag classes after it each wrap one Enabled switch, which gives
    /// every section its own named property on ConfigurationDto.
    /// </summary>
    public class OrdersConfiguration
    {
        public bool Enabled { get; set; }
    }

    public class SearchAutomaticallyConfiguration
    {
        public bool Enabled { get; set; }
    }

    public class ProgressNotesConfiguration
    {
        public bool Enabled { get; set; }
    }

    public class CopyAssessmentNotesConfiguration
    {
        public bool Enabled { get; set; }
    }

    public class MessagesConfiguration
    {
        public bool Enabled { get; set; }
    }

    public class ImageReplicationConfiguration
    {
        public bool Enabled { get; set; }
    }

    public class AboutScreenConfiguration
    {
        public bool ShowDatabaseVersion { get; set; }
    }

    public class MobileCaptureConfiguration
    {
        public bool AllowCapturesFromNonMobileBrowsers { get; set; }
    }

    /// <summary>
    /// The pixel counts, JPEG quality and UV limits have no range attributes, so nothing in this
    /// class enforces bounds such as min below max.
    /// </summary>
    public class SilhouetteMobileConfiguration
    {
        public int Upload2DImageResizeMaxPixelCount { get; set; }
        
        public int UploadReferenceImageResizeMaxPixelCount { get; set; }
        
        public int Upload2DJpegQuality { get; set; }
        
        public double FiducialDetectionLimitUVMin { get; set; }
        
        public double FiducialDetectionLimitUVMax { get; set; }
    }

    public class Mobile2DConfiguration
    {
        /// <summary>
        /// The nullable thresholds let the section carry no resize value at all. The UV limits and
        /// JpegQuality are not nullable and default to 0 when unset.
        /// </summary>
        public int? UploadImageResizeClientSizeThreshold { get; set; }

        public int? UploadImageResizeMaxPixelCount { get; set; }

        public double FiducialDetectionLimitUVMin { get; set; }

        public double FiducialDetectionLimitUVMax { get; set; }

        public int JpegQuality { get; set; }
    }

    /// <summary>
    /// This holds both the upload tuning and the identity values the certificate actions depend on.
    /// GenerateAuthenticationCertificate refuses to run while ClientId is null.
    /// </summary>
    public class Mobile3DConfiguration
    {
        public int? UploadImageResizeClientSizeThreshold { get; set; }

        public int? UploadImageResizePrimaryMaxPixelCount { get; set; }

        public int? UploadImageResizeSecondaryMaxPixelCount { get; set; }

        public string ProcessingServiceUrl { get; set; }

        public string TokenScope { get; set; }

        public string AuthorityUrl { get; set; }

        public Guid? ClientId { get; set; }

        public AuthenticationCertificate ActiveCertificate { get; set; }

        public AuthenticationCertificate PendingCertificate { get; set; }

        /// <summary>
        /// Each removal day count sits beside its own Enabled flag, and nothing here ties the two
        /// together or bounds the counts.
        /// </summary>
        public bool JpegFileRemovalEnabled { get; set; }

        public int JpegFileRemovalDays { get; set; }

        public bool OutputFileRemovalEnabled { get; set; }

        public int OutputFileRemovalDays { get; set; }

        public int JpegQuality { get; set; }

        public Mobile2d3dEditGroup EditGroup { get; set; }

        public bool CertificateExpiryAlertEmailEnabled { get; set; }

        public Guid? CertificateExpiryAlertEmailGroup { get; set; }
    }

    /// <summary>
    /// This describes a certificate without its key material. IsExpired is a stored, settable flag
    /// rather than being computed from Expiry here, so the two are set independently.
    /// </summary>
    public class AuthenticationCertificate
    {
        public Guid Id { get; set; }

        public string Thumbprint { get; set; }

        public string Subject { get; set; }

        public CertificateState State { get; set; }

        public DateTime IssuedAt { get; set; }

        public DateTime Expiry { get; set; }

        public bool IsExpired { get; set; }
        
    }

    public class PatternHidingConfiguration
    {
        public int TimeoutMinutes { get; set; }
    }

    /// <summary>
    /// MaxPixelCount and ClientResizeMinSize are unconstrained ints, and no relation between them
    /// is checked here.
    /// </summary>
    public class ImageSdrConfiguration
    {
        public int MaxPixelCount { get; set; }

        public bool ClientResize { get; set; }

        public int JpegQuality { get; set; }

        public int ClientResizeMinSize { get; set; }
    }
}
