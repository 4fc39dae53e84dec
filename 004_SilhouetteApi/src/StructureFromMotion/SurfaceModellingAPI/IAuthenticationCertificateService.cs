/*
 * Declares generating an authentication certificate for a host and client id, and reading a
 * certificate's file data by its id.
 */
using System;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.StructureFromMotion.SurfaceModellingAPI
{
    public interface IAuthenticationCertificateService
    {
        IOperationResult<AuthenticationCertificateDto> GenerateCertificate(Uri host, Guid clientId);
        IOperationResult<AuthenticationCertificateFileData> GetCertificateData(Guid id);
    }
}
