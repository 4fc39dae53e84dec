using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain;

/// <summary>
/// Access to a single row in the exthauthproviderrolekeys table.
/// </summary>
public partial class ExternalAuthenticationProviderRoleKey : IDomainObject, ISoftDeletableDomainObject, IVersioned
{
    /// <summary>
    /// Identifier of the role that should be fulfilled using the user object identified by <see cref="Key"/>.
    /// </summary>
    public Guid RoleId
    {
        // Writes go straight to the row data and are only persisted and audited when Save is
        // called.
        get => Row.roleFk;
        set => Row.roleFk = value;
    }

    /// <summary>
    /// Identifier of the external authentication provider containing the user identified by <see cref="Key"/>.
    /// </summary>
    public Guid ExternalAuthenticationProviderId
    {
        get => Row.externalAuthenticationProviderFk;
        set => Row.externalAuthenticationProviderFk = value;
    }

    /// <summary>
    /// User object identifier to be associated with the role identified by <see cref="RoleId"/>
    /// when contacting the external authentication provider identified by
    /// <see cref="ExternalAuthenticationProviderId"/>.
    /// </summary>
    public string Key
    {
        // Key is stored as given; no trimming, null check or uniqueness check happens here.
        get => Row.key;
        set => Row.key = value;
    }

    /// <summary>
    /// Creates a new instance of <see cref="ExternalAuthenticationProviderRoleKey"/> for use. This object will be
    /// persisted to the database when <see cref="Save"/> is called.
    /// </summary>
    /// <param name="externalAuthenticationProviderId">
    /// The value to store in the <see cref="ExternalAuthenticationProviderId"/> field.
    /// </param>
    /// <param name="roleId">
    /// The value to store in the <see cref="RoleId"/> field.
    /// </param>
    /// <param name="key">
    /// The value to store in the <see cref="Key"/> field.
    /// </param>
    /// <returns>Returns the instance of <see cref="ExternalAuthenticationProviderRoleKey"/> created.</returns>
    public static ExternalAuthenticationProviderRoleKey CreateNew(
        Guid externalAuthenticationProviderId, Guid roleId, string key)
    {
        // The object starts with IsNew set before Row is assigned, so the Row setter leaves
        // originalRow null and the first Save inserts and audits every field as created.
        return new ExternalAuthenticationProviderRoleKey
        {
            IsNew = true,
            Row = new RowClasses.ExternalAuthenticationProviderRoleKey_rowdata
            {
                externalAuthenticationProviderFk = externalAuthenticationProviderId,
                roleFk = roleId,
                key = key
            }
        };
    }

    /// <summary>
    /// Gets all the entries that have the specified <paramref name="staffGroupId"/> as its
    /// <see cref="RoleId"/> field.
    /// </summary>
    /// <param name="staffGroupId">
    /// The role identifier to use when selecting and returning the entities.
    /// </param>
    /// <returns>
    /// Returns the collection of objects found for the specified <paramref name="staffGroupId"/>.
    /// </returns>
    public static IReadOnlyList<ExternalAuthenticationProviderRoleKey> GetByRole(Guid staffGroupId)
    {
        // Each row from the query is wrapped through Load, so the returned objects are not new and
        // start with a snapshot for change tracking; an empty query gives an empty array, never
        // null.
        return Database.Instance.ExternalAuthenticationProviderRoleKey.GetByRole(staffGroupId).Select(Load).ToArray();
    }
}
