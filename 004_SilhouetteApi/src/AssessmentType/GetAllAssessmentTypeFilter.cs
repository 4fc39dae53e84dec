using System;

namespace Silhouette.Api.AssessmentType
{
    using Silhouette.DataAccess.Domain;

    /// <summary>
    /// Query filter for listing assessment types; every field is optional.
    /// </summary>
    public class GetAllAssessmentTypeFilter
    {
        /// <summary>
        ///     Gets or sets the version type of the assessment type.
        /// </summary>
        public AssessmentTypeVersionType? Type { get; set; }

        /// <summary>
        /// Gets or sets the optional asssessment type id to filter on.
        /// </summary>
        public Guid? AssessmentTypeId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether statistics should be included in the response.
        /// The default value is <c>false</c> since it is a more expensive request. If provided it must be a boolean.
        /// </summary>
        public bool? IncludeStatistics { get; set; }
    }
}
