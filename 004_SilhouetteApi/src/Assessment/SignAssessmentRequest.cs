/*
 * Pairs the assessment to sign with the signer's password.
 */
using System;

namespace Silhouette.Api.Assessment
{
    public sealed class SignAssessmentRequest
    {
        public Guid AssessmentId { get; set; }

        public string Password { get; set; }
    }
}
