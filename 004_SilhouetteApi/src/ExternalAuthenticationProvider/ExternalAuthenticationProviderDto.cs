/*
 * Provider entry returned to clients, holding an identifier, a scheme and a display name copied
 * from the repository record.
 */
using System;

namespace Silhouette.Api.ExternalAuthenticationProvider
{
    public class ExternalAuthenticationProviderDto
    {
        public Guid Id { get; set; }
        public string? Scheme { get; set; }
        public string? DisplayName { get; set; }
    }
}
