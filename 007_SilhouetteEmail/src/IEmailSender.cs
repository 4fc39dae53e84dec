/*
 * Declares asynchronous sending of one typed email under a caller-supplied id, with optional PDF
 * attachments, linked resources and a related system event id, yielding a Guid.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Silhouette.Email
{
    public interface IEmailSender
    {
        Task<Guid> SendAsync(
            Guid emailId,
            DataAccess.Domain.EmailType emailType,
            string to,
            string subject,
            string body,
            IList<EmailPdfFileAttachment> pdfAttachments = null, 
            IList<LinkedResource> linkedResources = null,
            Guid? systemEventId = null);
    }
}
