using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for wound attribute values.
    /// </summary>
    public interface IWoundAttribute_dataAccess : IDataAccessBase<WoundAttribute_rowdata>
    {
        /// <summary>
        /// Returns all attribute values in a series.
        /// </summary>
        List<WoundAttribute_rowdata> SelectBySeries(Guid seriesId);

        /// <summary>
        /// Returns attribute values that repeat for the same series and type, for clean-up.
        /// </summary>
        List<WoundAttribute_rowdata> SelectDuplicateWoundAttributes();

        /// <summary>
        /// Find a wound attribute by series and type - will return null if not found
        /// </summary>
        WoundAttribute_rowdata SelectBySeriesAndAttributeType(Guid seriesWFk, Guid attributeTypeFk);

        /// <summary>
        /// Find a wound attribute with a certain value for a given attribute type.
        /// </summary>
        /// <param name="excludedSeriesId">Series to exclude (cannot be null).</param>
        /// <returns>The list of matching wound attributes.</returns>
        List<WoundAttribute_rowdata> SelectByAttributeTypeKeyAndValue(Guid attributeTypeKey, string value, Guid excludedSeriesId);
    }
}
