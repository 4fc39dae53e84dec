/*
 * Carries an action's email output settings: template, report attachment flag and recipient
 * groups, which default to an empty list.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api.Admin
{
    public class AssessmentActionOutputEmailDto
    {
        public Guid Id { get; set; }

        public EmailTemplateDto EmailTemplate { get; set; }

        public bool AttachReport { get; set; }

        public IList<EmailRecipientGroupDto> EmailRecipientGroups { get; set; } = new List<EmailRecipientGroupDto>();
    }
}
