/*
 * Builds a self-signed X.509 certificate for a client. The subject combines the client code, the
 * client id and the host's domain labels as DC components. A fresh 2048-bit RSA key signs it with
 * SHA-256 and PKCS#1 padding. Validity runs for one year from midnight UTC today.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Silhouette.Api.StructureFromMotion
{
	public class AuthenticationCertificateGenerator : IAuthenticationCertificateGenerator
	{
		public X509Certificate2 Generate(string clientCode, Uri host, Guid clientId)
		{
			// Labels are reversed and empty ones dropped, so "api.example.com" or
			// "api.example.com." gives "DC=com, DC=example, DC=api".
			var dcSegment = string.Join(", ", host.Host.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).AsEnumerable().Reverse().Select(s => String.Concat("DC=", s)));

			var subjectName = $"CN={clientCode}, CN={clientId}, {dcSegment}";

			using (var rsa = RSA.Create(2048))
			{
				var certRequest = new CertificateRequest(subjectName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

				certRequest.CertificateExtensions.Add(
					new X509BasicConstraintsExtension(false, false, 0, true));

				certRequest.CertificateExtensions.Add(
					new X509KeyUsageExtension(X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.DigitalSignature, true));

				certRequest.CertificateExtensions.Add(
					new X509SubjectKeyIdentifierExtension(certRequest.PublicKey, false));

				var now = DateTimeOffset.UtcNow;
				// Subtracting the time of day truncates to midnight UTC, so a call at 14:30 UTC
				// yields a start of 00:00 the same day.
				var notBefore = now.Add(-now.TimeOfDay);
				var notAfter = notBefore.AddYears(1);

				var cert = certRequest.CreateSelfSigned(notBefore, notAfter);
				cert.FriendlyName = "Silhouette Surface Modelling Service Authentication";

				return cert;
			}
		}
	}
}
