/*
 * Handles email templates for the admin API: it lists and bulk-updates system templates, downloads
 * one template's content as a file, returns a template populated for a staff user, queues an
 * email, and uploads new template bytes with metadata. Most actions check their input, call the
 * template service and convert its operation result with GenerateActionResult. The download action
 * builds its HttpResponseMessage directly so it can stream the content. An upload that names an
 * assessment type also needs the ManageOrganization right, checked through the injected
 * authorization service.
 */
using Microsoft.Web.Http;
using Silhouette.Api.Authorization;
using Silhouette.Api.Infrastructure;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace Silhouette.Api.Admin.EmailTemplate;

[RoutePrefix("v{version:apiVersion}/emailtemplate")]
[ApiVersion("4.0")]
[SuppressMessage("ReSharper", "RouteTemplates.ActionRoutePrefixCanBeExtracted")]
[SuppressMessage("ReSharper", "RouteTemplates.MethodMissingRouteParameters")]
public class EmailTemplateController: GaltetecApiController
{
    private readonly IEmailTemplateService emailTemplateService;
    private readonly IAuthorizationService authorizationService;

    public EmailTemplateController(IEmailTemplateService emailTemplateService, IAuthorizationService authorizationService)
    {
        this.emailTemplateService = emailTemplateService ?? throw new ArgumentNullException(nameof(emailTemplateService));
        this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
    }

    [HttpGet]
    [Route("")]
    [ResponseType(typeof(System.Collections.Generic.List<EmailTemplateDto>))]
    public IHttpActionResult GetSystemEmailTemplates()
    {
        var response = this.emailTemplateService.GetSystemEmailTemplates();
        return this.GenerateActionResult(response);
    }

    [HttpPut]
    [Route("")]
    [ResponseType(typeof(System.Collections.Generic.List<EmailTemplateDto>))]
    public IHttpActionResult Put([FromBody] System.Collections.Generic.List<EmailTemplateDto> emailTemplateDtos)
    {
        // A missing list binds as null and is rejected with InvalidParameters; an empty list is
        // passed on to the service.
        if (emailTemplateDtos == null)
        {
            var operationResult = OperationResult.Error(OperationStatus.InvalidParameters, new OperationError("emailTemplateDtos", "An email template dto must be provided."));
            return this.GenerateActionResult(operationResult);
        }

        var result = this.emailTemplateService.Update(emailTemplateDtos);
        return this.GenerateActionResult(result);
    }

    [HttpGet]
    [Route("template/{id}")]
    public async Task<HttpResponseMessage> GetEmailTemplate(Guid id)
    {
        // Failure and absence are told apart in this order: a failed result becomes a 500 carrying
        // the service errors, while a successful result with no template becomes a 404.
        var result = await this.emailTemplateService.GetEmailTemplateStreamAsync(id);
        if (!result.Success)
        {
            return this.Request.CreateResponse(HttpStatusCode.InternalServerError, result.Errors.ToArray());
        }

        if (result.Result == null)
        {
            return this.Request.CreateErrorResponse(HttpStatusCode.NotFound, "Email template not found");
        }

        try
        {
            // StreamContent takes the template stream, so disposing the response later also
            // disposes the stream.
            var response = this.Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StreamContent(result.Result.Template);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The file name is URL-encoded so that any character is safe in the header; a space,
            // for example, becomes '+'.
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = HttpUtility.UrlEncode(result.Result.FileName)
            };

            return response;
        }
        catch
        {
            // If building the response throws, no response owns the stream yet, so it is disposed
            // here before the exception is rethrown.
            result.Result.Template.Dispose();
            throw;
        }
    }

    [HttpGet]
    [Route("template/{id}/populate")]
    public IHttpActionResult GetPopulatedEmailTemplate(Guid id, Guid staffUserId)
    {
        // Empty ids are rejected before the service is called.
        if (id == Guid.Empty)
        {
            return this.GenerateActionResult(OperationResult.Error(OperationStatus.InvalidParameters, new OperationError("id", "An email template id must be provided.")));
        }

        if (staffUserId == Guid.Empty)
        {
            return this.GenerateActionResult(OperationResult.Error(OperationStatus.InvalidParameters, new OperationError("id", "A user id must be provided.")));
        }

        // The service builds the result through its welcome-email population, using both ids.
        return this.GenerateActionResult(this.emailTemplateService.GetPopulatedWelcomeEmailTemplate(id, staffUserId));
    }

    [HttpPost]
    [Route("queue")]
    public IHttpActionResult QueueEmail([FromBody] QueueEmailRequest queueEmailRequest)
    {
        // A null body is rejected; the ids inside a body are passed to QueueEmail without any
        // Guid.Empty check.
        if (queueEmailRequest == null)
        {
            return this.GenerateActionResult(OperationResult.Error(OperationStatus.InvalidParameters, new OperationError("queueEmailRequest", "A queue email request must be provided.")));
        }

        var response = this.emailTemplateService.QueueEmail(queueEmailRequest.EmailTemplateId, queueEmailRequest.StaffUserId);
        return this.GenerateActionResult(response);
    }

    [HttpPut]
    [Route("template/{id}")]
    [ResponseType(typeof(EmailTemplateDto))]
    public async Task<IHttpActionResult> PutEmailTemplate(Guid id, [FromUri] EmailTemplateUpdateParameters parameters, [RawHttpRequestBody] byte[] template)
    {
        // A null parameters object is rejected before any rights check.
        if (parameters == null)
        {
            return this.GenerateActionResult(OperationResult<EmailTemplateDto>.Error(OperationStatus.InvalidParameters, "Parameters are required"));
        }

        // The extra ManageOrganization check applies only when AssessmentTypeId has a value;
        // otherwise any caller who reaches this action may upload.
        if (parameters.AssessmentTypeId.HasValue && !this.authorizationService.HasRights(OrganizationRights.ManageOrganization))
        {
            return this.GenerateActionResult(OperationResult<EmailTemplateDto>.Error(OperationStatus.InsufficientRights));
        }

        // The id, metadata and bytes are passed on unchanged; the service decides what to store.
        var result = await
            this.emailTemplateService.UpdateTemplateAsync(id, parameters, template);
        return this.GenerateActionResult(result);
    }
}
