using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public class SurfaceModelVersionRepository : ISurfaceModelVersionRepository
    {
        /// <summary>
        /// Gets a surface modelling version given its ID.
        /// </summary>
        /// <param name="id">The ID of the surface modelling version to fetch.</param>
        /// <exception cref="ArgumentNullException"/>
        /// <returns></returns>
        public SurfaceModelVersion Get(Guid id)
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentNullException("id", "A surface modelling version ID is required.");
            }
            return SurfaceModelVersion.Load(id);
		}

		/// <summary>
		/// No guard on version; lookup rules, including whether deleted versions show up, belong to
		/// SelectByVersion.
		/// </summary>
		public SurfaceModelVersion GetByVersion(int version, bool includeDeleted = false)
		{
            return SurfaceModelVersion.SelectByVersion(version, includeDeleted);
		}

        public IList<SurfaceModelVersion> GetAll()
        {
            return SurfaceModelVersion.SelectAll();
        }

        /// <summary>
        /// Which version counts as latest is decided by SelectLatest, not here.
        /// </summary>
        public SurfaceModelVersion GetLatest()
        {
            return SurfaceModelVersion.SelectLatest();
        }
    }
}
