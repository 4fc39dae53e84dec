using System;
using System.Security.Claims;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain;

public partial class ExternalAuthenticationProviderRoleKey
{
    /// <summary>
    /// Returns a value indicating whether the <paramref name="id"/> passed in is undefined, i.e. whether this
    /// object does not have a corresponding database entry yet or not.
    /// </summary>
    /// <param name="id">The id to test.</param>
    /// <returns>True if the row.id field is undefined, false otherwise.</returns>
    public static bool IsUndefinedId(Guid id)
    {
        // Guid.Empty marks an id that has not been assigned, so only the all-zero Guid counts as
        // undefined.
        return id.Equals(Guid.Empty);
    }

    public static ExternalAuthenticationProviderRoleKey Load(Guid id)
    {
        // A missing row yields null rather than an exception, so callers must check the result.
        return Load(Database.Instance.ExternalAuthenticationProviderRoleKey.select(id));
    }

    /// <summary>
    /// Returning null for a null row lets Select(Load) pass through missing rows without throwing.
    /// </summary>
    public static ExternalAuthenticationProviderRoleKey Load(RowClasses.ExternalAuthenticationProviderRoleKey_rowdata row)
    {
        if (row == null)
        {
            return null;
        }
        // IsNew stays false here, so assigning Row takes a snapshot into originalRow for later
        // dirty checks and update audits.
        var result = new ExternalAuthenticationProviderRoleKey();
        result.Row = row;
        return result;
    }
}
