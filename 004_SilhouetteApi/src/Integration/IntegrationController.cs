/*
 * Exposes HTTP endpoints through which an external system reads, creates, updates and deletes
 * integration records, and merges patients, exchanging them as serialized text. Every endpoint
 * that takes a type segment first runs it through IntegrationTypeValidation, so unknown types get
 * a 400 before any service is called. Write endpoints read the whole body as a string, reject
 * blank bodies, deserialize it into the type-specific model and call the matching injected
 * service. Both deserialization failures and service outcomes are IOperationResult values handed
 * to GenerateActionResult. Reads go through CreateGetResponse, which maps the result status to an
 * HTTP status and serializes the model as application/xml.
 */
using Silhouette.Api.Security.Authorization;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.Web.Http;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Integration controller
    /// </summary>
    [ApiVersion("4.0"), RoutePrefix("v{version:apiVersion}/integration")]
    [AuthorizeLicensedResource(LicensedFeature.Integration)]
    [ScopeAuthorize("integration_api")]
    public class IntegrationController : GaltetecApiController
    {
        /// <summary>
        /// Each injected service serves one integration type; the constructor rejects null for
        /// every one, so none of these fields can be null once the controller exists.
        /// </summary>
        private readonly IIntegrationPatientService patientService;

        private readonly IIntegrationEncounterService encounterService;

        private readonly IIntegrationOrderService orderService;

        private readonly IIntegrationMessageService messageService;

        private readonly IIntegrationAssessmentService assessmentService;

        public  IntegrationController(IIntegrationPatientService patientService, 
                        IIntegrationEncounterService encounterService, 
                        IIntegrationOrderService orderService,
                        IIntegrationMessageService messageService,
                        IIntegrationAssessmentService assessmentService)

        {
            this.patientService = patientService ?? throw new ArgumentNullException(nameof(patientService));
            this.encounterService = encounterService ?? throw new ArgumentNullException(nameof(encounterService));
            this.orderService = orderService ?? throw new ArgumentNullException(nameof(orderService));
            this.messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));
            this.assessmentService = assessmentService ?? throw new ArgumentNullException(nameof(assessmentService));
        }

        /// <summary>
        /// Only Patient and Assessment can be read; any other known type falls to the default
        /// branch and gets a 400 with a different message from an unrecognised type.
        /// </summary>
        [HttpGet, Route("{type}/{id}")]
        public HttpResponseMessage Get(string type, Guid id)
        {
            // An unrecognised type string stops here with 400, so the switch below only ever sees
            // a parsed IntegrationType.
            if (!IntegrationTypeValidation.IsKnownIntegrationType(type, out var integrationType))
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, $"Unsupported type '{type}'");
            }

            switch (integrationType)
            {
                case IntegrationType.Patient:
                    var getPatientResult = patientService.Get(id);
                    return CreateGetResponse(getPatientResult);
                case IntegrationType.Assessment:
                    var getAssessmentResult = assessmentService.Get(id);
                    return CreateGetResponse(getAssessmentResult);
                default:
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, $"There is no support for integration type '{type}' via this API.");
            }
        }

        /// <summary>
        /// The status code comes from the operation result, not from whether a body exists.
        /// NotFound returns an empty body. Any other success serializes the model as UTF-8 XML. Any
        /// other failure puts the result's message in a plain text body under the same mapped
        /// status.
        /// </summary>
        private HttpResponseMessage CreateGetResponse<T>(IOperationResult<T> result) where T: IntegrationModelBase
        {
            var response = Request.CreateResponse(result.Status.GetStatusCode());

            if (result.Status.GetStatusCode() == HttpStatusCode.NotFound)
            {
                return response;
            }

            // A failed result that is not NotFound has no model to serialize, so its message text
            // becomes the body instead.
            response.Content = result.Success
                ? new StringContent(result.Result.Serialize<T>(), Encoding.UTF8, "application/xml")
                : new StringContent(result.Message);

            return response;
        }

        /// <summary>
        /// Create passes create=true to Save, so the service's Create method runs. Messages are
        /// accepted here, unlike in Update.
        /// </summary>
        [HttpPost, Route("{type}")]
        public async Task<IHttpActionResult> Create(string type, HttpRequestMessage message)
        {
            if (!IntegrationTypeValidation.IsKnownIntegrationType(type, out var integrationType))
            {
                return BadRequest($"Unsupported type '{type}'");
            }

            // The body is read as raw text because Save picks the model type to deserialize into
            // from the route's type, not from content negotiation.
            var contentString = await message.Content.ReadAsStringAsync();
            var contents = contentString;
            if (string.IsNullOrWhiteSpace(contents))
            {
                return BadRequest("No message contents (body) provided");
            }

            return Save(integrationType, contents, true);
        }
        
        /// <summary>
        /// Update shares Save with create=false, so each supported type goes to its service's
        /// Update method.
        /// </summary>
        [HttpPut, Route("{type}")]
        public async Task<IHttpActionResult> Update(string type, HttpRequestMessage message)
        {
            if (!IntegrationTypeValidation.IsKnownIntegrationType(type, out var integrationType))
            {
                return BadRequest($"Unsupported type '{type}'");
            }
            
            // Messages are rejected before the body is read because SaveMessage ignores the create
            // flag, so a PUT would otherwise create a new message.
            if (integrationType == IntegrationType.Message)
            {
                return BadRequest($"There is no support for integration type '{type}' via this API.");
            }

            var contentString = await message.Content.ReadAsStringAsync();
            var contents = contentString;
            if (string.IsNullOrWhiteSpace(contents))
            {
                return BadRequest("No message contents (body) provided");
            }

            return Save(integrationType, contents,false);
        }

        /// <summary>
        /// Delete is a POST to {type}/delete carrying the full model in the body rather than an id
        /// in the URL. Only patients can be deleted; other known types get a 400.
        /// </summary>
        [HttpPost, Route("{type}/delete")]
        public async Task<IHttpActionResult> Delete(string type, HttpRequestMessage message)
        {
            if (!IntegrationTypeValidation.IsKnownIntegrationType(type, out var integrationType))
            {
                return BadRequest($"Unsupported type '{type}'");
            }

            var contentString = await message.Content.ReadAsStringAsync();
            var contents = contentString;
            if (string.IsNullOrWhiteSpace(contents))
            {
                return BadRequest("No message contents (body) provided");
            }

            switch (integrationType)
            {
                // If the body does not deserialize as an IntegrationPatient, the failed
                // deserialization result itself becomes the response and the service is never
                // called.
                case IntegrationType.Patient:
                    var patientResult = IntegrationModelBase.TryDeserialize<IntegrationPatient>(contents);
                    return patientResult.Success
                        ? GenerateActionResult(await patientService.DeletePatient(patientResult.Result))
                        : GenerateActionResult(patientResult);
                default:
                    return BadRequest($"There is no support for deleting integration type '{type}' via this API.");
            }
        }

        /// <summary>
        /// MergePatients has no type segment. The body must deserialize as IntegrationMergePatients
        /// before patientService.MergePatients is awaited.
        /// </summary>
        [HttpPost, Route("mergepatients")]
        public async Task<IHttpActionResult> MergePatients(HttpRequestMessage message)
        {
            var contentString = await message.Content.ReadAsStringAsync();
            var contents = contentString;
            if (string.IsNullOrWhiteSpace(contents))
            {
                return BadRequest("No message contents (body) provided");
            }

            var patientResult = IntegrationModelBase.TryDeserialize<IntegrationMergePatients>(contents);
            if (!patientResult.Success)
            {
                return GenerateActionResult(patientResult);
            }

            var mergePatientsResult = await patientService.MergePatients(patientResult.Result);

            return GenerateActionResult(mergePatientsResult);
        }

        /// <summary>
        /// Save is shared by Create and Update. It deserializes the body into the model for the
        /// given type and calls the matching save helper, where the create flag chooses between
        /// Create and Update. Assessment is not handled here, so it falls to the default branch,
        /// whose message names the parsed enum value rather than the raw route text.
        /// </summary>
        private IHttpActionResult Save(IntegrationType integrationType, string contents, bool create)
        {
            switch (integrationType)
            {
                case IntegrationType.Patient:
                    var patientResult = IntegrationModelBase.TryDeserialize<IntegrationPatient>(contents);
                    return patientResult.Success
                        ? GenerateActionResult(SavePatient(patientResult.Result, create))
                        : GenerateActionResult(patientResult);
                case IntegrationType.Encounter:
                    var encounterResult = IntegrationModelBase.TryDeserialize<IntegrationEncounter>(contents);
                    return encounterResult.Success
                        ? GenerateActionResult(SaveEncounter(encounterResult.Result, create))
                        : GenerateActionResult(encounterResult);
                case IntegrationType.Order:
                    var orderResult = IntegrationModelBase.TryDeserialize<IntegrationOrder>(contents);
                    return orderResult.Success
                        ? GenerateActionResult(SaveOrder(orderResult.Result, create))
                        : GenerateActionResult(orderResult);
                case IntegrationType.Message:
                    var messageResult = IntegrationModelBase.TryDeserialize<IntegrationMessage>(contents);
                    return messageResult.Success
                        ? GenerateActionResult(SaveMessage(messageResult.Result))
                        : GenerateActionResult(messageResult);
                default:
                    return BadRequest($"Integration type '{integrationType}' is not supported.");
            }
        }

        /// <summary>
        /// The create flag picks the service call: true calls CreatePatient and false calls
        /// UpdatePatient. SaveEncounter and SaveOrder below follow the same pattern.
        /// </summary>
        private IOperationResult<Guid> SavePatient(IntegrationPatient patient, bool create)
        {
            return !create ? patientService.UpdatePatient(patient) : patientService.CreatePatient(patient);
        }

        private IOperationResult<Guid> SaveEncounter(IntegrationEncounter encounter, bool create)
        {
            return !create ? encounterService.UpdateEncounter(encounter) : encounterService.CreateEncounter(encounter);
        }

        private IOperationResult<Guid> SaveOrder(IntegrationOrder order, bool create)
        {
            return !create ? orderService.UpdateOrder(order) : orderService.CreateOrder(order);
        }

        /// <summary>
        /// Messages can only be created, so there is no create flag, and the id in the result is
        /// nullable.
        /// </summary>
        private IOperationResult<Guid?> SaveMessage(IntegrationMessage message)
        {
            return messageService.CreateMessage(message);
        }
    }
}
