using System;
using System.Security.Claims;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain;

public partial class FiducialType
{
	#region Class Methods

	/// <summary>
	/// Returns a value indicating whether the `id` passed in is undefined, i.e. whether this
	/// object does not have a corresponding database entry yet or not.
	/// </summary>
	/// <param name="id">
	/// The id to test.
	/// </param>
	/// <returns>
	/// Returns true if the `row.Id` field is undefined, false otherwise.
	/// </returns>
	public static bool IsUndefinedId(Guid id)
	{
		// Only Guid.Empty is treated as undefined.
		return id.Equals(Guid.Empty);
	}

	public static FiducialType Load(Guid id)
	{
		// A missing row gives null rather than an exception.
		return Load(Database.Instance.FiducialType.select(id));
	}

	public static FiducialType Load(RowClasses.FiducialType_rowdata row)
	{
		if (row == null)
		{
			return null;
		}
		// IsNew stays false, so assigning Row snapshots the loaded values for dirty checks and
		// update audits.
		var result = new FiducialType();
		result.Row = row;
		return result;
	}

	#endregion
}
