/*
 * Lists external authentication providers and manages the key mappings that link a provider to a
 * role or to an access group. Reads delegate to the domain types' load and query helpers. Creates
 * build a mapping object and save it without returning it, while deletes load by id and delete
 * only if a record was found.
 */
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.DataAccess.Repositories
{
    /// <inheritdoc />
    public class ExternalAuthenticationProviderRepository : IExternalAuthenticationProviderRepository
    {
        /// <inheritdoc />
        public IReadOnlyList<ExternalAuthenticationProvider> Get()
        {
            // Each provider row is turned into a domain object and the sequence is copied into an
            // array. The returned list is therefore fixed at call time.
            return Database.Instance.ExternalAuthenticationProvider.select().Select(ExternalAuthenticationProvider.Load).ToArray();
        }

        /// <inheritdoc />
        public IReadOnlyList<ExternalAuthenticationProviderRoleKey> GetProviderRoleMapping(Guid roleId)
        {
            return ExternalAuthenticationProviderRoleKey.GetByRole(roleId);
        }

        /// <inheritdoc />
        public IReadOnlyList<ExternalAuthenticationProviderAccessGroupKey> GetProviderAccessGroupMapping(Guid accessGroupId)
        {
            return ExternalAuthenticationProviderAccessGroupKey.GetByAccessGroup(accessGroupId);
        }

        /// <inheritdoc />
        public ExternalAuthenticationProviderRoleKey GetAuthenticationProviderGroupKey(Guid id)
        {
            return ExternalAuthenticationProviderRoleKey.Load(id);
        }

        /// <inheritdoc />
        public void DeleteProviderRoleMapping(Guid id)
        {
            // The null-conditional call turns a delete of an unknown id into a silent no-op
            // instead of an error.
            GetAuthenticationProviderGroupKey(id)?.Delete();
        }

        /// <inheritdoc />
        public void CreateProviderRoleMapping(Guid externalAuthenticationProviderId, Guid roleId, string key)
        {
            // The mapping is saved at once but not returned; callers read it back through
            // GetProviderRoleMapping.
            var mapping = ExternalAuthenticationProviderRoleKey.CreateNew(externalAuthenticationProviderId, roleId, key);
            mapping.Save();
        }

        /// <inheritdoc />
        public void DeleteProviderAccessGroupMapping(Guid id)
        {
            // As with role mappings, an unknown access group key id is silently ignored.
            GetAuthenticationProviderAccessGroupKey(id)?.Delete();
        }

        /// <summary>
        /// Retrieves an access group key from a given id.
        /// </summary>
        /// <param name="id">The Id of the access group key being requested.</param>
        /// <returns>If found; otherwise, null.</returns>
        private ExternalAuthenticationProviderAccessGroupKey GetAuthenticationProviderAccessGroupKey(Guid id)
        {
            return ExternalAuthenticationProviderAccessGroupKey.Load(id);
        }

        /// <inheritdoc />
        public void CreateProviderAccessGroupMapping(Guid externalAuthenticationProviderId, Guid accessGroupId, string key)
        {
            // The access group key is built with Create rather than CreateNew and then saved
            // immediately; nothing is returned.
            var mapping = ExternalAuthenticationProviderAccessGroupKey.Create(externalAuthenticationProviderId, accessGroupId, key);
            mapping.Save();
        }
    }
}
