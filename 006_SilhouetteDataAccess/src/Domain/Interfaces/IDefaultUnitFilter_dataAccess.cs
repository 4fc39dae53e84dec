/*
 * Adds a single-row lookup of a default unit filter by user identifier to the row base.
 */
using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	public interface IDefaultUnitFilter_dataAccess : IDataAccessBase<DefaultUnitFilter_rowdata>
	{
		DefaultUnitFilter_rowdata GetByUserId(Guid userId);
	}
}
