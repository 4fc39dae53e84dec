using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    using System;
    using System.Collections.Generic;
    using Silhouette.DataAccess.Framework;
    using NodaTime;

    public interface IAnatomy_dataAccess : IDataAccessBase<Anatomy_rowdata>
    {
        /// <summary>
        /// Returns the anatomy entries under the given parent at the given level of the tree.
        /// </summary>
        List<Anatomy_rowdata> SelectByParentAndLevel(Guid parentId, int level);
        /// <summary>
        /// Sort order to use for the given anatomy when it is added among its siblings.
        /// </summary>
        int GetNextSortOrder(Anatomy_rowdata anatomy);

        #region Anatomy Endpoint Synchornization Methods

        /// <summary>
        /// Get the latest anatomy change time.
        /// </summary>
        Instant? GetMostRecentUpdateTime();

        /// <summary>
        /// Determines whether the anatomy identified with the provided has any children.
        /// </summary>
        /// <param name="id">The id of the anatomy.</param>
        /// <returns>True if the anatomy has children, otherwise false.</returns>
        bool HasChildren(Guid id);

        #endregion
    }
}
