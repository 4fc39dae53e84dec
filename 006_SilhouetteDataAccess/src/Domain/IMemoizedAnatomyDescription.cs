using System;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Memoises the computation of Anatomy descriptions.
    /// </summary>
    public interface IMemoizedAnatomyDescription
    {
        /// <summary>
        /// Gets the description for the anatomy identified with the provided id.
        /// </summary>
        /// <param name="anatomyId">The id of the anatomy whose description is required.</param>
        /// <returns>The description of the anatomy.</returns>
        string GetDescription(Guid anatomyId);
    }
}
