using System;
using System.Collections.Generic;

using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Provides all repository methods for the <see cref="ExternalAuthenticationProvider"/>,
    /// <see cref="ExternalAuthenticationProviderRoleKey"/> and
    /// <see cref="ExternalAuthenticationProviderAccessGroupKey"/>object.
    /// </summary>
    public interface IExternalAuthenticationProviderRepository
    {
        /// <summary>
        /// Gets all the external authentication providers.
        /// </summary>
        /// <returns>a collection of <see cref="ExternalAuthenticationProvider"/> objects.</returns>
        IReadOnlyList<ExternalAuthenticationProvider> Get();

        /// <summary>
        /// Returns the provider key mappings for one role, across all providers.
        /// </summary>
        IReadOnlyList<ExternalAuthenticationProviderRoleKey> GetProviderRoleMapping(Guid roleId);
        /// <summary>
        /// Returns the provider key mappings for one access group, across all providers.
        /// </summary>
        IReadOnlyList<ExternalAuthenticationProviderAccessGroupKey> GetProviderAccessGroupMapping(Guid accessGroupId);

        /// <summary>
        /// Takes the id of the mapping row itself, not the role id.
        /// </summary>
        void DeleteProviderRoleMapping(Guid id);
        /// <summary>
        /// Maps a provider-side key string to a role for the given provider.
        /// </summary>
        void CreateProviderRoleMapping(Guid externalAuthenticationProviderId, Guid roleId, string key);

        /// <summary>
        /// Takes the id of the mapping row itself, not the access group id.
        /// </summary>
        void DeleteProviderAccessGroupMapping(Guid guid);
        /// <summary>
        /// Maps a provider-side key string to an access group for the given provider.
        /// </summary>
        void CreateProviderAccessGroupMapping(Guid externalAuthenticationProviderId, Guid accessGroupId, string key);
    }
}
