/*
 * Reads, creates and promotes authentication certificate records through static
 * AuthenticationCertificate methods. PromotePendingCertificate switches a pending certificate to
 * active and then deletes the certificate that was active before it. Both certificates are taken
 * from one GetCurrent result.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public class AuthenticationCertificateRepository : IAuthenticationCertificateRepository
    {
        public AuthenticationCertificate GetActive()
        {
            return AuthenticationCertificate.GetActive();
        }

        public IReadOnlyList<AuthenticationCertificate> GetCurrent()
        {
            return AuthenticationCertificate.GetCurrent();
        }

        public AuthenticationCertificate Create(Guid azureClientId, string clientCode, 
            DateTime issuedAt, DateTime expiry, string subject, string thumbprint, CertificateState state, byte[] data)
        {
            var certificate = AuthenticationCertificate.CreateNew(azureClientId, clientCode, issuedAt, expiry,
                subject, thumbprint, state, data);
            // The record is saved before it is returned, so the caller receives one that has
            // already been written.
            certificate.Save();

            return certificate;
        }

        public AuthenticationCertificate Get(Guid id)
        {
            // The row is selected by id and then handed to AuthenticationCertificate.Load.
            return AuthenticationCertificate.Load(Database.Instance.AuthenticationCertificate.select(id));
        }

        public IReadOnlyList<AuthenticationCertificate> GetByState(CertificateState state)
        {
            return AuthenticationCertificate.GetByState(state);
        }

        public void PromotePendingCertificate(Guid pendingCertificateId)
        {
            IReadOnlyList<AuthenticationCertificate> certificates = GetCurrent();
            // Only a pending certificate found in the current set can be promoted. An unknown id,
            // or one that is not pending, returns without any change.
            AuthenticationCertificate pendingCertificate = certificates.FirstOrDefault(x => x.Id == pendingCertificateId 
                                                                                            && x.State == CertificateState.Pending);

            if (pendingCertificate == null)
            {
                return;
            }

            // Make certificate active
            pendingCertificate.State = CertificateState.Active;
            // The new active state is saved before the old certificate is deleted, so between the
            // two steps there is still an active certificate.
            pendingCertificate.Save();

            // Remove old active certificate
            AuthenticationCertificate activeCertificate = certificates.FirstOrDefault(x => x.State == CertificateState.Active 
                                                                                           && x.Id != pendingCertificateId);
            activeCertificate?.Delete();
        }
    }
}
