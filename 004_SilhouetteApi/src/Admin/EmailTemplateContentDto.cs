/*
 * Adds the template body text to an email template record.
 */
namespace Silhouette.Api.Admin
{
    public class EmailTemplateContentDto : EmailTemplateDto
    {
        public string Template { get; set; }
    }
}
