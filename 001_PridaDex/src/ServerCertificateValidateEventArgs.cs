/*
 * Carries the server certificate, chain and policy errors to a single ServerCertificateValidate
 * handler. The handler sets IsValid to accept the certificate.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
namespace PridaDex {
	public class ServerCertificateValidateEventArgs : EventArgs {
		internal ServerCertificateValidateEventArgs(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
			this.certificate = certificate;
			this.chain = chain;
			this.sslPolicyErrors = sslPolicyErrors;
		}

		private readonly X509Certificate certificate;

		public X509Certificate Certificate {
			get { return this.certificate; }
		}

		private readonly X509Chain chain;
		public X509Chain Chain {
			get { return this.chain; }
		}

		private readonly SslPolicyErrors sslPolicyErrors;
		public SslPolicyErrors SslPolicyErrors {
			get { return this.sslPolicyErrors; }
		}

		/// <summary>
		/// Starts false, so a handler that never sets IsValid makes ValidateCertificate reject the
		/// certificate.
		/// </summary>
		private bool isValid;
		public bool IsValid {
			get { return this.isValid; }
			set { this.isValid = value; }
		}
	}
}
