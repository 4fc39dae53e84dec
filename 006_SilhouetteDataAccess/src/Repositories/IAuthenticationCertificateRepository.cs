/*
 * Stores authentication certificates with issue and expiry times, subject, thumbprint, state and
 * raw bytes, and reads the active one, the current ones, or one by id or state.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IAuthenticationCertificateRepository
    {
        AuthenticationCertificate GetActive();

        IReadOnlyList<AuthenticationCertificate> GetCurrent();

        AuthenticationCertificate Create(
            Guid azureClientId,
            string clientCode,
            DateTime issuedAt,
            DateTime expiry,
            string subject,
            string thumbprint,
            CertificateState state,
            byte[] data);

        AuthenticationCertificate Get(Guid id);

        IReadOnlyList<AuthenticationCertificate> GetByState(CertificateState state);

        /// <summary>
        /// Takes the id of a pending certificate to promote.
        /// </summary>
        void PromotePendingCertificate(Guid pendingCertificateId);
    }
}
