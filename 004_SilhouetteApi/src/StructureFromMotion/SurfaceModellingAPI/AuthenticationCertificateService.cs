/*
 * Creates and retrieves authentication certificates used to obtain modelling-service tokens.
 * GenerateCertificate builds a certificate for the current license's client code and stores it
 * with its PFX export inside a database transaction. It returns the mapped metadata.
 * GetCertificateData returns a stored certificate's file data by ID. Failures during generation
 * become GenericError, and an unknown ID becomes NoData.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using AutoMapper;
using Silhouette.Api.StructureFromMotion.SurfaceModellingAPI;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.StructureFromMotion.SurfaceModellingAPI
{
    public class AuthenticationCertificateService : IAuthenticationCertificateService
    {
        private readonly IAuthenticationCertificateGenerator certificateGenerator;
        private readonly IAuthenticationCertificateRepository certificateRepository;
        private readonly ILicenseService licenseService;
        private readonly IMapper mapper;

        public AuthenticationCertificateService(IAuthenticationCertificateGenerator certificateGenerator,
            IAuthenticationCertificateRepository certificateRepository,
            ILicenseService licenseService, IMapper mapper)
        {
            this.certificateGenerator = certificateGenerator ?? throw new ArgumentNullException(nameof(certificateGenerator));
            this.certificateRepository = certificateRepository ?? throw new ArgumentNullException(nameof(certificateRepository));
            this.licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public IOperationResult<AuthenticationCertificateDto> GenerateCertificate(Uri host, Guid clientId)
        {
            var licenseDto = this.licenseService.CurrentLicense;

            var existingCertificates = this.certificateRepository.GetCurrent();
            // The first certificate becomes InUse at once. While any current certificate exists, a
            // new one is stored as Pending until a successful token request promotes it.
            var state = existingCertificates.Any() ? CertificateState.Pending : CertificateState.InUse;

            try
            {
                using (var x509Certificate = this.certificateGenerator.Generate(licenseDto.ClientCode, host, clientId))
                {
                    using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
                    {
                        // Earlier pending certificates are deleted in the same transaction before
                        // the new one is created, so generating again replaces a pending
                        // certificate rather than adding another.
                        foreach (var pendingCertificate in this.certificateRepository.GetByState(CertificateState.Pending))
                        {
                            pendingCertificate.Delete(false);
                        }

                        // The PFX export is the byte form that TryGetToken later loads back into
                        // an X509Certificate2.
                        var generatedCertificate = this.certificateRepository.Create(clientId, licenseDto.ClientCode,
                            x509Certificate.NotBefore, x509Certificate.NotAfter,
                            x509Certificate.Subject, x509Certificate.Thumbprint,
                            state, x509Certificate.Export(X509ContentType.Pfx));

                        // An exception before Commit skips it and falls to the catch, which
                        // returns GenericError without the exception details.
                        transaction.Commit();

                        return OperationResult<AuthenticationCertificateDto>.Ok(this.mapper.Map<AuthenticationCertificateDto>(generatedCertificate));
                    }
                }
            }
            catch
            {
                return OperationResult<AuthenticationCertificateDto>.Error(OperationStatus.GenericError);
            }
        }

        public IOperationResult<AuthenticationCertificateFileData> GetCertificateData(Guid id)
        {
            var certificate = this.certificateRepository.Get(id);

            return certificate is not null
                ? OperationResult<AuthenticationCertificateFileData>.Ok(this.mapper.Map<AuthenticationCertificateFileData>(certificate))
                : OperationResult<AuthenticationCertificateFileData>.Error(OperationStatus.NoData);
        }
    }
}
