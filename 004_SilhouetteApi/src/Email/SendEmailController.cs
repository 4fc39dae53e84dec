/*
 * Exposes POST v4.0/sendemail/passwordreset, which passes the request body to the send email
 * service and turns its operation result into the HTTP response.
 */
using System;
using System.Web.Http;
using Microsoft.Web.Http;
using Silhouette.Api.Security.Authorization;

namespace Silhouette.Api.Email
{
    [ApiVersion("4.0")]
    [RoutePrefix("v{version:apiVersion}/sendemail")]
    [ScopeAuthorize("send_email")]
    public class SendEmailController : GaltetecApiController
    {
        private readonly ISendEmailService sendEmailService;

        public SendEmailController(ISendEmailService sendEmailService)
        {
            this.sendEmailService = sendEmailService ?? throw new ArgumentNullException(nameof(sendEmailService));
        }

        [Route("passwordreset")]
        [HttpPost]
        public IHttpActionResult PasswordReset(PasswordResetDto request)
        {
            // A missing body binds to null and gets 400 before the service is reached.
            if (request == null) return this.BadRequest();

            var result = sendEmailService.SendPasswordReset(request);
            return GenerateActionResult(result);
        }
    }
}
