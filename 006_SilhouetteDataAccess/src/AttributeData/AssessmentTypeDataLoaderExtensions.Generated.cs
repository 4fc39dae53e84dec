/*
 * Shortcuts that build a composite version id for the fixed encounter or order assessment type and
 * hand it to the loader. With AssessmentTypeDataLoader, the Get forms throw
 * AssessmentDefinitionNotFound when nothing matches, while the TryGet forms return (false, null).
 */
#pragma warning disable

namespace Silhouette.DataAccess.AttributeData
{
    using Common;
    using DataTypes;
    using Domain;
    using Repositories;

    public static class AssessmentTypeDataLoaderExtensions
    {
        /// <summary>
        /// Example: GetEncounter(2) calls Get(new
        /// AssessmentTypeVersionId(EncounterAssessmentTypeId, 2)).
        /// </summary>
        public static AssessmentTypeData GetEncounter(this IAssessmentTypeDataLoader assessmentTypeDataLoader,
            int definitionVersion)
        {
            return assessmentTypeDataLoader.Get(new AssessmentTypeVersionId(DataAccessConstants.EncounterAssessmentTypeId,
                definitionVersion));
        }

        public static (bool, AssessmentTypeData) TryGetEncounter(this IAssessmentTypeDataLoader assessmentTypeDataLoader,
            int definitionVersion)
        {
            // Returns the loader's tuple unchanged. The bool is true only when the data was found.
            return assessmentTypeDataLoader.TryGet(new AssessmentTypeVersionId(DataAccessConstants.EncounterAssessmentTypeId,
                definitionVersion));
        }

        public static AssessmentTypeData GetOrder(this IAssessmentTypeDataLoader assessmentTypeDataLoader,
            int definitionVersion)
        {
            // Same as GetEncounter, but uses OrderAssessmentTypeId as the type id.
            return assessmentTypeDataLoader.Get(new AssessmentTypeVersionId(DataAccessConstants.OrderAssessmentTypeId,
                definitionVersion));
        }

        public static (bool, AssessmentTypeData) TryGetOrder(this IAssessmentTypeDataLoader assessmentTypeDataLoader,
            int definitionVersion)
        {
            return assessmentTypeDataLoader.TryGet(new AssessmentTypeVersionId(DataAccessConstants.OrderAssessmentTypeId,
                definitionVersion));
        }
    }
}
