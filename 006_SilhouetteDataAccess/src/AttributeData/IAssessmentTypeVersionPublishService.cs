/*
 * Publishing, checking whether a draft is modified, and retiring are all keyed by assessment type
 * id, not by version id.
 */
using System;

namespace Silhouette.DataAccess.AttributeData
{
    public interface IAssessmentTypeVersionPublishService
    {
        AssessmentTypeVersionPublishResult Publish(Guid assessmentTypeId);

        bool DraftIsModified(Guid assessmentTypeId);

        AssessmentTypeRetiredResult Retire(Guid assessmentTypeId);
    }
}
