using System.Collections.Generic;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.ClinicalExport
{
    /// <summary>
    /// Compares AssessmentTypeVersions.
    /// The OrderIndex for each AssessmentTypeVersion is currently based on OrderAssessmentsBy,
    /// but that may not make sense to users so we use the user-specified order for export.
    /// However, this raises complications for comparing "Wound State" IDs to anything else -
    /// they appear to have null or empty "UserAssessmentTypeOrderIndex" depending on the context,
    /// and are typically placed at the end of all other assessments. As such, we treat it the same.
    /// </summary>
    public sealed class AssessmentTypeClinicalExportComparer : IComparer<AssessmentTypeVersion>
    {
        /// <summary>
        /// Nulls sort after non-null values. Wound State sorts after every other type, and two
        /// Wound State versions compare as equal.
        /// </summary>
        public int Compare(AssessmentTypeVersion x, AssessmentTypeVersion y)
        {
            if (x == null && y == null) { return 0; }
            if (x == null) { return 1; }
            if (y == null) { return -1; }

            // swap Wound State and a null to force Wound State to go AFTER other assessments
            if (x.AssessmentTypeId == WoundStateConstants.WoundStateAssessmentTypeId)
            {
                return (y.AssessmentTypeId == WoundStateConstants.WoundStateAssessmentTypeId)
                    ? 0
                    : 1;
            }
            else if (y.AssessmentTypeId == WoundStateConstants.WoundStateAssessmentTypeId)
            {
                return -1;
            }

            // Subtraction assumes the OrderIndex values are small enough that the difference
            // cannot overflow int. Only the sign of the result matters.
            return x.OrderIndex - y.OrderIndex;
        }

    }
}
