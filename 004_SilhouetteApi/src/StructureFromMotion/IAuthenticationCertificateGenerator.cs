/*
 * Declares building an X509Certificate2 from a client code, a host URI and a client id.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Silhouette.Api.StructureFromMotion
{
    public interface IAuthenticationCertificateGenerator
    {
        X509Certificate2 Generate(string clientCode, Uri host, Guid clientId);
    }
}
