/*
 * Request body naming the email template and the staff user to queue an email for.
 */
using System;

namespace Silhouette.Api.Admin.EmailTemplate;

public class QueueEmailRequest
{
    public Guid EmailTemplateId { get; set; }
    public Guid StaffUserId { get; set; }
}
