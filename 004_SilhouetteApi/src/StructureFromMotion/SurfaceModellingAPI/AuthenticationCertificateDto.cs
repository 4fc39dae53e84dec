/*
 * Carries an authentication certificate's metadata, with no certificate bytes: IDs, client code,
 * thumbprint, subject, validity window, lifecycle State and an expiry flag.
 * AuthenticationCertificateService fills it by mapping.
 */
using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.StructureFromMotion.SurfaceModellingAPI
{
	public class AuthenticationCertificateDto
    {
        public Guid Id { get; set; }

        public Guid AzureClientId { get; set; }

        public string ClientCode { get; set; }

        public string Thumbprint { get; set; }

        public string Subject { get; set; }

        public DateTime IssuedAt { get; set; }

        public DateTime Expiry { get; set; }

        public CertificateState State { get; set; }

        public bool IsExpired { get; set; }
	}
}
