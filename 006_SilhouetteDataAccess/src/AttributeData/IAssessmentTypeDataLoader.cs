/*
 * Declares how assessment type data is fetched: by version id, typed or as a Guid, or by
 * assessment type id for the active or draft version. It also fetches the active patient-note
 * types and offers three levels of cache removal: one version, one type, or all.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.AttributeData
{
    public interface IAssessmentTypeDataLoader
    {
        (bool, AssessmentTypeData) TryGet(AssessmentTypeVersionId assessmentTypeVersionId);

        AssessmentTypeData Get(AssessmentTypeVersionId assessmentTypeVersionId);

        AssessmentTypeData Get(Guid assessmentTypeVersionId);

        AssessmentTypeData GetActiveOrNull(Guid assessmentTypeId);

        AssessmentTypeData GetDraft(Guid assessmentTypeId);

        IReadOnlyList<AssessmentTypeData> GetActivePatientNotes();

        void RemoveCachedDefinition(Guid assessmentTypeVersionId);

        void RemoveCachedDefinitions(Guid assessmentTypeId);

        void RemoveCachedDefinitions();
    }
}
