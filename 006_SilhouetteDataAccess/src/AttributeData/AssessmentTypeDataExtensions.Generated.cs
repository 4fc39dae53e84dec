/*
 * Extension helpers that query a loaded AssessmentTypeData: they pick out identifier,
 * image-capture and wound state attribute types, find sets by key, and test the version type.
 * Wound state access is a chain of checks. The data must qualify through HasWoundState, it must
 * hold the WoundState set, and that set must hold the wound state attribute type. Each step throws
 * if its condition fails, so callers that only want to test should call HasWoundState first.
 * Results typed as IEnumerable are deferred queries that run only when enumerated.
 */
#pragma warning disable

namespace Silhouette.DataAccess.AttributeData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using DataTypes;
    using Domain;
    using log4net;
    using Repositories;

    public static class AssessmentTypeDataExtensions
    {
        /// <summary>
        /// Loads every active patient note definition through the loader and merges their
        /// identifier attribute types into one list. The list is ordered by note, then by set. If
        /// any one note's definition is missing, the whole call fails with the loader's exception.
        /// </summary>
        public static IReadOnlyList<AttributeType> GetPatientIntegrationIdentifiers(this IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            return assessmentTypeDataLoader.GetActivePatientNotes()
                .SelectMany(assessmentData => assessmentData.AttributeTypes)
                .Where(attributeType => attributeType.IsIdentifier)
                .ToList();
        }

        public static IReadOnlyList<AttributeType> GetIntegrationIdentifiers(this AssessmentTypeData assessmentTypeData)
        {
            return assessmentTypeData.AttributeTypes.Where(attributeType => attributeType.IsIdentifier).ToList();
        }

        /// <summary>
        /// True for any assessment type of the Wound kind, and also for the one dedicated wound
        /// state assessment type, whatever its kind.
        /// </summary>
        public static bool HasWoundState(this AssessmentTypeData assessmentTypeData)
        {
            var assessmentTypeVersion = assessmentTypeData.AssessmentTypeVersion;
            return assessmentTypeVersion.AssessmentTypeType == AssessmentType.Type.Wound
                   || assessmentTypeVersion.AssessmentTypeId == WoundStateConstants.WoundStateAssessmentTypeId;
        }

        public static AttributeSet GetWoundStateAttributeSet(this AssessmentTypeData assessmentTypeData)
        {
            // This check comes first so that a non-wound type throws InvalidOperationException,
            // which signals a caller error. A wound type that lacks the set gets the definition
            // exception below instead.
            if (!assessmentTypeData.HasWoundState())
            {
                throw new InvalidOperationException($"Cannot get WoundState set from non wound/wound state assessment type (AssessmentTypeVersionId: {assessmentTypeData.AssessmentTypeVersion.Id})");
            }

            // SingleOrDefault throws if two sets share the WoundState key, rather than picking one
            // of them.
            var attributeSet = assessmentTypeData.GetAttributeSetByAttributeSetKey(WoundStateConstants.WoundStateAttributeSetKey);
            if (attributeSet == null)
            {
                throw new InvalidAssessmentDefinitionException($"Wound AssessmentType must contain the WoundState set. AssessmentTypeVersionId: {assessmentTypeData.AssessmentTypeVersion.Id}");
            }

            return attributeSet;
        }

        /// <summary>
        /// Deferred filter: the sets are read when the result is enumerated, not when this method
        /// is called.
        /// </summary>
        public static IEnumerable<AttributeSet> GetAttributeSetsExcludingWoundState(this AssessmentTypeData assessmentTypeData)
        {
            return assessmentTypeData.Sets.Where(set => set.AttributeSetKey != WoundStateConstants.WoundStateAttributeSetKey);
        }

        public static IEnumerable<AttributeType> GetAttributeTypesExcludingWoundState(this AssessmentTypeData assessmentTypeData)
        {
            var attributeSets = assessmentTypeData.GetAttributeSetsExcludingWoundState();
            return attributeSets.SelectMany(set => set.AttributeTypes);
        }

        public static AttributeType GetWoundStateAttributeType(this AttributeSet attributeSet)
        {
            // Callers must pass the set that GetWoundStateAttributeSet returned; any other set is
            // rejected.
            if (attributeSet.AttributeSetKey != WoundStateConstants.WoundStateAttributeSetKey)
            {
                throw new InvalidOperationException("Cannot get the wound state AttributeType from a non WoundState Set");
            }

            // Exactly one attribute type may carry the wound state key. A second match throws from
            // SingleOrDefault.
            var woundStateAttributeType = attributeSet.AttributeTypes
                .SingleOrDefault(attributeType =>
                    attributeType.AttributeTypeKey == WoundStateConstants.WoundStateAttributeTypeKey);

            if (woundStateAttributeType == null)
            {
                throw new InvalidAssessmentDefinitionException($"Wound State AttributeSet ({attributeSet.Id}) is missing Wound State AttributeType");
            }

            return woundStateAttributeType;
        }

        public static AttributeType GetWoundStateAttributeType(this AssessmentTypeData assessmentTypeData)
        {
            return assessmentTypeData.GetWoundStateAttributeSet().GetWoundStateAttributeType();
        }

        /// <summary>
        /// Returns null when no encounter domain id attribute type exists. This differs from the
        /// wound state getters, which throw.
        /// </summary>
        public static AttributeType GetEncounterDomainIdAttributeType(this AssessmentTypeData assessmentTypeData)
        {
            return assessmentTypeData.AttributeTypes.FirstOrDefault(attributeType =>
                attributeType.AttributeTypeKey == DataAccessConstants.EncounterDomainIdAttributeTypeKey);
        }

        /// <summary>
        /// Returns null when no lookup has the given id. It still throws if the data has no valid
        /// wound state set or attribute type.
        /// </summary>
        public static AttributeLookup GetWoundStateAttributeLookup(this AssessmentTypeData assessmentTypeData,
            Guid lookupId)
        {
            return assessmentTypeData.GetWoundStateAttributeType().Lookups
                .FirstOrDefault(lookup => lookup.Id == lookupId);
        }

        public static IReadOnlyList<AttributeLookup> GetWoundStateAttributeLookups(this AssessmentTypeData assessmentTypeData)
        {
            return assessmentTypeData.GetWoundStateAttributeType().Lookups;
        }

        public static IEnumerable<AttributeType> GetImageCaptureAttributeTypes(this AssessmentTypeData assessmentTypeData)
        {
            return assessmentTypeData.AttributeTypes.Where(attributeType =>
                attributeType.DataType == AttributeTypeDataType.ImageCapture);
        }

        public static IEnumerable<string> GetVariableNames(this AssessmentTypeData assessmentTypeData)
        {
            return assessmentTypeData.AttributeTypes.Select(attributeType => attributeType.VariableName);
        }

        public static bool IsDraft(this AssessmentTypeData assessmentTypeData)
        {
            return assessmentTypeData.AssessmentTypeVersion.IsDraft();
        }

        public static bool IsDraft(this AssessmentTypeVersion assessmentTypeVersion)
        {
            return assessmentTypeVersion.VersionType == AssessmentTypeVersionType.Draft;
        }

        public static bool IsActive(this AssessmentTypeVersion assessmentTypeVersion)
        {
            return assessmentTypeVersion.VersionType == AssessmentTypeVersionType.Active;
        }

        /// <summary>
        /// Returns null when no set has the key, and throws if more than one does.
        /// </summary>
        public static AttributeSet GetAttributeSetByAttributeSetKey(this AssessmentTypeData assessmentTypeData, Guid attributeSetKey)
        {
            return assessmentTypeData.Sets.SingleOrDefault(set => set.AttributeSetKey == attributeSetKey);
        }
    }
}
