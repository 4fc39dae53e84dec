/*
 * Extends the email template DTO with the template content held in a memory stream.
 */
using System.IO;

namespace Silhouette.Api.Admin;

public class EmailTemplateStreamDto : EmailTemplateDto
{
    public MemoryStream Template { get; set; }
}
