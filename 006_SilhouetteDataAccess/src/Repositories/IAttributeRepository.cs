/*
 * Reads attribute definitions: attribute types, their lookup values, attribute sets, validations
 * and wound state displays, found by assessment type version, attribute set or set key, search
 * definition type, assessment type or an id list. Every member shown is a query. Several take
 * includeDeleted or visibleOnly flags that default to false.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IAttributeRepository
    {
        IReadOnlyList<AttributeType> GetAttributesByAssessmentTypeVersion(Guid assessmentTypeVersionId);

        IReadOnlyList<AttributeLookup> GetLookupsByAttribute(Guid attributeTypeId, bool includeDeleted = false);

        /// <summary>
        /// Returns a string for one attribute type rather than an AttributeType object.
        /// </summary>
        string GetAttributeTypeGeneratedId(Guid attributeTypeId);

        IReadOnlyList<AttributeType> GetAttributeTypesByAttributeSet(Guid attributeSetId, bool visibleOnly = false);

        IReadOnlyList<AttributeType> GetAttributeTypesBySearchDefinitionType(SearchDefinitionType searchDefinitionType);

        IReadOnlyList<AttributeLookup> GetAttributeLookupsBySearchDefinitionType(SearchDefinitionType searchDefinitionType);

        AttributeType GetAttributeType(Guid attributeTypeId, bool includeDeleted = false);

        AttributeLookup GetAttributeLookup(Guid attributeLookupId, bool includeDeleted = false);

        /// <summary>
        /// Returns IReadOnlyCollection rather than IReadOnlyList, so callers cannot index into it.
        /// </summary>
        IReadOnlyCollection<AttributeLookup> GetAttributeLookupsByAttributeSet(Guid attributeSetId, bool includeDeleted = false);

        AttributeSet GetAttributeSet(Guid attributeSetId);

        /// <summary>
        /// The only member here returning a mutable List rather than a read-only collection.
        /// </summary>
        List<AttributeSet> GetAttributeSets(Guid assessmentTypeVersionId);

        IReadOnlyList<AttributeSet> GetAttributeSetsByType(AttributeSetType type);

        IReadOnlyList<ImageCaptureValidation> GetImageCaptureValidations(Guid attributeTypeId);

        IReadOnlyList<AttributeType> GetPersistentAttributeTypes(Guid assessmentTypeVersionId);

        /// <summary>
        /// Takes a collection of ids to fetch several attribute types in one call.
        /// </summary>
        IReadOnlyList<AttributeType> GetAttributeTypesByIds(IReadOnlyCollection<Guid> attributeTypeIds);

        IReadOnlyList<AttributeSetValidation> GetAttributeValidationsByAttributeSet(Guid id);
        IReadOnlyList<AttributeLookup> GetAttributeLookupsByAssessmentTypeVersion(Guid assessmentTypeVersionId);
        IReadOnlyList<WoundStateDisplay> GetWoundStateDisplays();

        IReadOnlyList<AttributeSet> GetAttributeSetsByAttributeSetKey(Guid attributeSetKey);

        IReadOnlyList<AttributeSet> GetAttributeSetsAssignablePatientNoteAssessmentType(Guid assessmentTypeId);

        IReadOnlyList<AttributeType> GetPublishedAttributeTypesByAssessmentType(Guid assessmentTypeId);
    }
}
