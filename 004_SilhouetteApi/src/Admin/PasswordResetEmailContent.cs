/*
 * Passes subject and body unchanged to the EmailContent base constructor, adding no members.
 */
using Silhouette.Api.Email;

namespace Silhouette.Api.Admin
{
    public class PasswordResetEmailContent : EmailContent
    {
        public PasswordResetEmailContent(string subject, string body)
            : base(subject, body)
        {
        }
    }
}
