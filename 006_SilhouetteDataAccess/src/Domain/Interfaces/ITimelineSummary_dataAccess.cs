/*
 * Declares data access for timeline summary rows, with lookups by assessment type version id and
 * by attribute type id.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface ITimelineSummary_dataAccess : IDataAccessBase<TimelineSummary_rowdata>
    {
        List<TimelineSummary_rowdata> SelectByAssessmentTypeVersion(Guid assessmentTypeVersionId);
        List<TimelineSummary_rowdata> SelectByAttributeType(Guid attributeTypeId);
    }
}
