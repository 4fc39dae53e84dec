using System.Collections.Generic;
using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract mapping roles to external authentication provider keys.
	/// </summary>
	public interface IExternalAuthenticationProviderRoleKey_dataAccess : IDataAccessBase<ExternalAuthenticationProviderRoleKey_rowdata>
	{
		/// <summary>
		/// Gets the external authentication provider keys by role.
		/// </summary>
		/// <param name="roleId">The role Unique Key.</param>
		/// <returns>A list of external authentication provider role keys.</returns>
		IReadOnlyList<ExternalAuthenticationProviderRoleKey_rowdata> GetByRole(Guid roleId);
	}
}
