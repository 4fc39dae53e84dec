using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Silhouette.Api.Admin.EmailTemplate;
using Silhouette.Api.Authorization;
using Silhouette.Api.Email;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Email;
using Silhouette.Email.Template.Models;
using Silhouette.Shared;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Admin;

public interface IEmailTemplateService
{
    /// <summary>
    /// Update and get come in sync and async forms. The template body is passed as raw bytes,
    /// separately from the update parameters.
    /// </summary>
    Task<OperationResult<EmailTemplateDto>> UpdateTemplateAsync(
        Guid id,
        EmailTemplateUpdateParameters parameters,
        byte[] template);

    OperationResult<EmailTemplateDto> UpdateTemplate(
        Guid id,
        EmailTemplateUpdateParameters parameters,
        byte[] template);

    Task<IOperationResult<EmailTemplateContentDto>> GetEmailTemplateAsync(Guid id);

    IOperationResult<EmailTemplateContentDto> GetEmailTemplate(Guid id);

    Task<IOperationResult<EmailTemplateStreamDto>> GetEmailTemplateStreamAsync(Guid id);

    IOperationResult<EmailTemplateStreamDto> GetEmailTemplateStream(Guid id);

    /// <summary>
    /// Retrieves the list of system-level email templates.
    /// </summary>
    IOperationResult<List<EmailTemplateDto>> GetSystemEmailTemplates();

    /// <summary>
    /// Updates the list of email templates.
    /// </summary>
    IOperationResult<List<EmailTemplateDto>> Update(List<EmailTemplateDto> emailTemplateDtos);

    /// <summary>
    /// Returns the populated welcome email template for a user.
    /// </summary>
    /// <param name="templateId">Email template id</param>
    /// <param name="userId">User id</param>
    IOperationResult<string> GetPopulatedWelcomeEmailTemplate(Guid templateId, Guid userId);

    /// <summary>
    /// Queues an email for delivery
    /// </summary>
    /// <param name="templateId">Email template id</param>
    /// <param name="userId">User id</param>
    IOperationResult<Guid> QueueEmail(Guid templateId, Guid userId);

    /// <summary>
    /// Password reset content is built from the model alone. The certificate reminder below needs
    /// an explicit template id.
    /// </summary>
    Task<IOperationResult<PasswordResetEmailContent>>
        GetPopulatedPasswordResetEmailTemplateAsync(PasswordReset model);

    Task<IOperationResult<EmailContent>> GetPopulatedCertificateReminderEmailTemplate(
        Guid templateId,
        ExpiringCertificate model);
}
