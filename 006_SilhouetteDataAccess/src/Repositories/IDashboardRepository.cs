/*
 * Lists all dashboards or those usable by one staff user, fetches one by id, and creates one from
 * an id, name and template.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Handles dashboards.
    /// </summary>
    public interface IDashboardRepository
    {
        IReadOnlyList<Dashboard> GetDashboards();

        IReadOnlyList<Dashboard> GetUsableDashboardsByUser(Guid staffUserId);

        Dashboard GetDashboardById(Guid id, bool includeDeleted = false);

        Dashboard CreateDashboard(Guid id, string name, string template);
    }
}
