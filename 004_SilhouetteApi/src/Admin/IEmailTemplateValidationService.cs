/*
 * Verifies an uploaded email template together with its recipient, cc and bcc values for a
 * template id. On success it yields update parameters.
 */
using System;
using Silhouette.Api.Admin.EmailTemplate;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin
{
    public interface IEmailTemplateValidationService
    {
        OperationResult<EmailTemplateUpdateParameters> VerifyTemplate(
            Guid templateId,
            string recipient,
            string cc,
            string bcc,
            byte[] template);
    }
}
