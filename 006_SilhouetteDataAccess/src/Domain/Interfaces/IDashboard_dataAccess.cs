/*
 * Adds two read-only list queries to the dashboard row base: all dashboards, and those usable by a
 * given staff user.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	public interface IDashboard_dataAccess : IDataAccessBase<Dashboard_rowdata>
	{
		IReadOnlyList<Dashboard_rowdata> SelectAll();

		IReadOnlyList<Dashboard_rowdata> GetUsableDashboardsByUser(Guid staffUserId);
	}
}
