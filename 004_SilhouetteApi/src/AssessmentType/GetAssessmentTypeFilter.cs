/*
 * Accepts exactly one of a definition version or a version type, and for the type only Published
 * or Draft.
 */
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using System;

namespace Silhouette.Api.AssessmentType
{
    public class GetAssessmentTypeFilter
    {
        /// <summary>
        /// Gets or sets the DefinitionVersion.
        /// </summary>
        public int? DefinitionVersion { get; set; }

        public AssessmentTypeVersionType? Type { get; set; }

        public bool IsValid()
        {
            if (DefinitionVersion != null && Type != null)
            {
                return false;
            }

            if (DefinitionVersion != null)
            {
                return true;
            }

            // When neither value is set, the code falls through to here and yields false.
            return Type != null && (Type == AssessmentTypeVersionType.Published || Type == AssessmentTypeVersionType.Draft);
        }
    }
}
