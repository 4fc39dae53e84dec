/*
 * Reads every provider from the repository and projects each one into a DTO that carries only its
 * id, scheme and display name.
 */
using System;
using System.Linq;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.ExternalAuthenticationProvider
{
    public class ExternalAuthenticationProviderService : IExternalAuthenticationProviderService
    {
        private readonly IExternalAuthenticationProviderRepository repository;

        public ExternalAuthenticationProviderService(IExternalAuthenticationProviderRepository externalAuthenticationProviderRepository)
        {
            this.repository = externalAuthenticationProviderRepository
                              ?? throw new ArgumentNullException(nameof(externalAuthenticationProviderRepository));
        }

        public IOperationResult<ExternalAuthenticationProviderDto[]> Get()
        {
            // ToArray runs the query here, so repository errors surface inside Get rather than
            // during serialization. An empty repository yields an empty array, which is still
            // wrapped as Ok.
            ExternalAuthenticationProviderDto[] externalAuthenticationProviders = this.repository.Get()
                .Select(p => new ExternalAuthenticationProviderDto
                {
                    Id = p.Id,
                    DisplayName = p.DisplayName,
                    Scheme = p.Scheme
                })
                .ToArray();

            // Always Ok, since this method has no error path of its own.
            return OperationResult<ExternalAuthenticationProviderDto[]>.Ok(externalAuthenticationProviders);
        }
    }
}
