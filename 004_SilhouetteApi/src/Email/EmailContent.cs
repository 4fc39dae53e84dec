/*
 * Immutable subject and body pair in which null inputs become empty strings, so neither property
 * is ever null.
 */
namespace Silhouette.Api.Email
{
    public class EmailContent
    {
        public EmailContent(string? subject, string? body)
        {
            Subject = subject ?? string.Empty;
            Body = body ?? string.Empty;
        }

        public string Subject { get; }

        public string Body { get; }
    }
}
