using System.Collections.Generic;
using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract mapping access groups to external authentication provider keys.
	/// </summary>
	public interface IExternalAuthenticationProviderAccessGroupKey_dataAccess : IDataAccessBase<ExternalAuthenticationProviderAccessGroupKey_rowdata>
	{
		/// <summary>
		/// Gets the external authentication provider access group keys by access group.
		/// </summary>
		/// <param name="accessGroupId">The access group Unique Key.</param>
		/// <returns>A list of external authentication provider access group keys.</returns>
		IReadOnlyList<ExternalAuthenticationProviderAccessGroupKey_rowdata> GetByAccessGroup(Guid accessGroupId);
	}
}
