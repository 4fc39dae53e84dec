using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin;

/// <summary>
/// API controller for managing email recipient groups.
/// </summary>
[ApiVersion("4.0")]
[RoutePrefix("v{version:apiVersion}/emailrecipient")]
public class EmailRecipientController : GaltetecApiController
{
    /// <summary>
    /// Set once in the constructor and never null after it, so the actions do no null checks of
    /// their own.
    /// </summary>
    private readonly IEmailRecipientService emailRecipientService;

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailRecipientController"/> class.
    /// </summary>
    /// <param name="emailRecipientService">The email recipient service.</param>
    public EmailRecipientController(IEmailRecipientService emailRecipientService)
    {
        this.emailRecipientService = emailRecipientService ?? throw new ArgumentNullException(nameof(emailRecipientService));
    }

    /// <summary>
    /// Get a single email recipient group by Id.
    /// Returns the group details including a list of member StaffUser Ids.
    /// </summary>
    /// <param name="id">The email recipient group Id.</param>
    [HttpGet]
    [Route("{id}")]
    [ResponseType(typeof(EmailRecipientGroupDto))]
    [AuthorizeSilhouetteRights(RequireRights.Any, 
        OrganizationRights.SilhouetteOnlineUserWrite, 
        OrganizationRights.SilhouetteOnlineEmailNotifications)]
    [AuthorizeLicensedResource]
    public IHttpActionResult Get(Guid id)
    {
        var result = emailRecipientService.Get(id);
        
        return GenerateActionResult(result);
    }

    /// <summary>
    /// Get a paginated list of email recipient groups.
    /// Returns summary information about each group.
    /// </summary>
    /// <param name="page">The zero-based page index.</param>
    /// <param name="pageSize">Number of records to return per page.</param>
    [HttpGet]
    [Route("")]
    [ResponseType(typeof(PaginatedDatasetResponse<EmailRecipientGroupDto>))]
    [AuthorizeSilhouetteRights(RequireRights.Any, 
        OrganizationRights.SilhouetteOnlineUserWrite, 
        OrganizationRights.SilhouetteOnlineEmailNotifications,
        OrganizationRights.AssessmentLiveScheduler)]
    [AuthorizeLicensedResource]
    public IHttpActionResult Get(int page = 0, int pageSize = Constants.DefaultPageSize)
    {
        // Paging values are passed through unchanged; page is zero-based, so page 0 with the
        // default size of 50 returns the first 50 groups.
        var result = emailRecipientService.Get(page, pageSize);
        
        return GenerateActionResult(result);
    }

    /// <summary>
    /// Get a paginated list of group members with staff user details.
    /// </summary>
    /// <param name="id">The email recipient group Id.</param>
    /// <param name="page">The zero-based page index.</param>
    /// <param name="pageSize">Number of records to return per page.</param>
    [HttpGet]
    [Route("{id}/members")]
    [ResponseType(typeof(PaginatedDatasetResponse<EmailRecipientGroupMember>))]
    [AuthorizeSilhouetteRights(OrganizationRights.SilhouetteOnlineUserWrite)]
    [AuthorizeLicensedResource]
    public IHttpActionResult Get(Guid id, int page = 0, int pageSize = Constants.DefaultPageSize)
    {
        var result = emailRecipientService.GetGroupMembers(id, page, pageSize);
        
        return GenerateActionResult(result);
    }
    
    /// <summary>
    /// Create a new email recipient group.
    /// </summary>
    /// <param name="emailRecipientGroupDto">The email recipient group to create.</param>
    [HttpPost]
    [Route("")]
    [ResponseType(typeof(EmailRecipientGroupDto))]
    [AuthorizeSilhouetteRights(OrganizationRights.SilhouetteOnlineUserWrite)]
    [AuthorizeLicensedResource]
    public IHttpActionResult Post([FromBody] EmailRecipientGroupDto emailRecipientGroupDto)
    {
        // Reject a missing body here so the service never receives null; the model binder yields
        // null for an empty or unparseable body.
        if (emailRecipientGroupDto == null)
        {
            var errorResult = OperationResult.Error(OperationStatus.ValidationFailed,
                new OperationError(nameof(emailRecipientGroupDto), "An email recipient group must be provided."));

            return GenerateActionResult(errorResult);
        }
        
        // Create requires the Id to be absent, so a client cannot choose the key of a new group or
        // pass an existing group to the create path.
        if (emailRecipientGroupDto.Id.HasValue)
        {
            var errorResult = OperationResult.Error(OperationStatus.ValidationFailed,
                new OperationError(nameof(emailRecipientGroupDto.Id), "Please do not provide an Id when saving a new email recipient group. Use Put to update."));

            return GenerateActionResult(errorResult);
        }
        
        var result = emailRecipientService.Create(emailRecipientGroupDto);
        
        return GenerateActionResult(result);
    }
    
    /// <summary>
    /// Update an existing email recipient group.
    /// </summary>
    /// <param name="id">The email recipient group Id.</param>
    /// <param name="emailRecipientGroupDto">The email recipient group to update.</param>
    [HttpPut]
    [Route("{id}")]
    [ResponseType(typeof(EmailRecipientGroupDto))]
    [AuthorizeSilhouetteRights(OrganizationRights.SilhouetteOnlineUserWrite)]
    [AuthorizeLicensedResource]
    public IHttpActionResult Put(Guid id, [FromBody] EmailRecipientGroupDto emailRecipientGroupDto)
    {
        if (emailRecipientGroupDto == null)
        {
            var errorResult = OperationResult.Error(OperationStatus.ValidationFailed,
                new OperationError(nameof(emailRecipientGroupDto), "An email recipient group must be provided."));

            return GenerateActionResult(errorResult);
        }
        
        // The service is given only the DTO, so the route id is not what it acts on; the Id in the
        // body must be present and picks the group to update.
        if (!emailRecipientGroupDto.Id.HasValue)
        {
            var errorResult = OperationResult.Error(OperationStatus.ValidationFailed,
                new OperationError(nameof(emailRecipientGroupDto.Id), "An Id must be provided to update an email recipient group."));

            return GenerateActionResult(errorResult);
        }
        
        var result = emailRecipientService.Update(emailRecipientGroupDto);
        
        return GenerateActionResult(result);
    }
    
    /// <summary>
    /// Delete an email recipient group and all its members.
    /// </summary>
    /// <param name="id">The email recipient group Id.</param>
    [HttpDelete]
    [Route("{id}")]
    [AuthorizeSilhouetteRights(OrganizationRights.SilhouetteOnlineUserWrite)]
    [AuthorizeLicensedResource]
    public IHttpActionResult Delete(Guid id)
    {
        var result = emailRecipientService.Delete(id);
        
        return GenerateActionResult(result);
    }
    
    /// <summary>
    /// Export an email recipient group as a zip file containing two CSV files.
    /// This should be used before deleting/renaming a group as this endpoint needs the group Id to be present.
    ///
    /// The first CSV file contains a list of group members.
    /// The second CSV file contains a list of email actions associated with the recipient group.
    /// </summary>
    [HttpGet]
    [Route("{id}/export")]
    [AuthorizeSilhouetteRights(OrganizationRights.SilhouetteOnlineUserWrite)]
    [AuthorizeLicensedResource]
    public System.Net.Http.HttpResponseMessage Export(Guid id)
    {
        var result = emailRecipientService.Export(id);
        
        // Failure statuses not listed here fall through the switch, and the code then builds an
        // attachment from the result's payload.
        if (result.Success == false)
        {
            switch (result.Status)
            {
                case OperationStatus.ResourceNotFound:
                    return Request.CreateErrorResponse(System.Net.HttpStatusCode.NotFound, $"No email recipient list with id {id}");
                case OperationStatus.ValidationFailed:
                    // Prefer the first field error's message, which is more specific than the
                    // overall result message; fall back to the message when the error list is
                    // empty.
                    return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, result.Errors.Any() ? result.Errors.Select(error => error.Message).FirstOrDefault() : result.Message);
                case OperationStatus.BusinessRuleFailed:
                    // A business rule failure during export is reported as a server error that
                    // names the group id and not the rule message.
                    return Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, $"An error has occurred while attempting to export email recipient list {id}");
            }
        }
        
        // The exporter rewinds the zip stream to position zero, so the attachment is sent from the
        // start of the archive.
        return GetResponseWithAttachment(result.Result, "EmailRecipientList.zip");
    }
}
