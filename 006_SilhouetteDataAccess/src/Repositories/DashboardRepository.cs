/*
 * Creates and fetches dashboards by delegating to the Dashboard domain type. CreateDashboard saves
 * the new dashboard before returning it, and GetDashboardById passes includeDeleted through to the
 * load.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public class DashboardRepository : IDashboardRepository
    {
        public Dashboard CreateDashboard(Guid id, string name, string template)
        {
            var dashboard = Dashboard.CreateNew(id, name, template);
            dashboard.Save();

            return dashboard;
        }

        public IReadOnlyList<Dashboard> GetDashboards()
        {
            return Dashboard.SelectAll();
        }

        public Dashboard GetDashboardById(Guid id, bool includeDeleted = false)
        {
            return Dashboard.Load(id, includeDeleted);
        }

        public IReadOnlyList<Dashboard> GetUsableDashboardsByUser(Guid staffUserId)
        {
            return Dashboard.GetUsableDashboardsByUser(staffUserId);
        }
    }
}
