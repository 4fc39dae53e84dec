/*
 * Reads attribute sets, attribute types, lookups, validations and wound state displays by passing
 * each query to static methods on the domain types, and GetAttributeSet assembles a full attribute
 * set with its child collections. The static RenameVariable path rewrites stored references to a
 * renamed variable in four places: the set's validation expressions, the organisation's report
 * filename format, the set's visibility expressions, and the report name templates of assessment
 * type versions linked to the set. Each rewrite step first checks whether the text mentions the
 * old name. It changes and saves only the records that do. Renaming is refused for a missing or
 * published set, and renames that change nothing return before any record is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common;
using Silhouette.Common.Expression;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Settings;

namespace Silhouette.DataAccess.Repositories
{
    public sealed class AttributeRepository : IAttributeRepository
    {
        public IReadOnlyList<AttributeType> GetAttributesByAssessmentTypeVersion(System.Guid assessmentTypeVersionId)
        {
            return AttributeType.SelectByAssessmentTypeVersion(assessmentTypeVersionId);
        }

        /// <summary>
        /// The includeDeleted flag is forwarded unchanged, so the caller decides whether deleted
        /// lookups are part of the result.
        /// </summary>
        public IReadOnlyList<AttributeLookup> GetLookupsByAttribute(System.Guid attributeTypeId, bool includeDeleted)
        {
            return AttributeLookup.GetAttributeLookups(attributeTypeId, includeDeleted);
        }

        /// <summary>
        /// Gets a list of attributeTypes for a particular AttributeSet.
        /// </summary>
        public IReadOnlyList<AttributeType> GetAttributeTypesByAttributeSet(System.Guid attributeSetId, bool visibleOnly = false)
        {
            // visibleOnly defaults to false and is forwarded unchanged to
            // AttributeType.GetAttributeTypes.
            return AttributeType.GetAttributeTypes(attributeSetId, visibleOnly);
        }

        public IReadOnlyList<AttributeType> GetAttributeTypesBySearchDefinitionType(SearchDefinitionType searchDefinitionType)
        {
            return AttributeType.GetBySearchDefinitionType(searchDefinitionType);
        }

        public IReadOnlyList<AttributeLookup> GetAttributeLookupsBySearchDefinitionType(SearchDefinitionType searchDefinitionType)
        {
            return AttributeLookup.GetBySearchDefinitionType(searchDefinitionType);
        }

        /// <summary>
        /// GetAttributeSet also calls this to fill an attribute set's Validations collection.
        /// </summary>
        public IReadOnlyList<AttributeSetValidation> GetAttributeValidationsByAttributeSet(System.Guid attributeSetId)
        {
            return AttributeSetValidation.SelectByAttributeSet(attributeSetId);
        }

        /// <summary>
        /// Gets an AttributeType.
        /// </summary>
        /// <param name="attributeTypeId">The AttributeType Id.</param>
        /// <param name="includeDeleted">Whether to include deleted AttributeType.</param>
        /// <returns>AttributeType.</returns>
        public AttributeType GetAttributeType(System.Guid attributeTypeId, bool includeDeleted = false)
        {
            return AttributeType.Load(attributeTypeId, includeDeleted);
        }

        /// <summary>
        /// Gets an attributeLookup.
        /// </summary>
        /// <param name="attributeLookupId">The AttributeLookup Id.</param>
        /// <param name="includeDeleted">Whether to include deleted AttributeLookup.</param>
        /// <returns>AttributeLookup.</returns>
        public AttributeLookup GetAttributeLookup(System.Guid attributeLookupId, bool includeDeleted = false)
        {
            return AttributeLookup.Load(attributeLookupId, includeDeleted);
        }

        /// <summary>
        /// Gets a list of attributeLookups for a particular AttributeSet.
        /// </summary>
        /// <param name="attributeSetId">The AttributeSet Id.</param>
        /// <param name="includeDeleted">Whether to include deleted AttributeLookup.</param>
        /// <returns>IReadOnlyCollection&lt;AttributeLookup&gt;.</returns>
        public IReadOnlyCollection<AttributeLookup> GetAttributeLookupsByAttributeSet(System.Guid attributeSetId, bool includeDeleted = false)
        {
            return AttributeLookup.SelectByAttributeSet(attributeSetId, includeDeleted);
        }

        /// <summary>
        /// Gets a list of attributeLookups for a particular assessmentTypeVersionId.
        /// </summary>
        /// <param name="assessmentTypeVersionId">The AssessmentTypeVersion Id.</param>
        /// <returns>IReadOnlyList&lt;AttributeLookup&gt;.</returns>
        public IReadOnlyList<AttributeLookup> GetAttributeLookupsByAssessmentTypeVersion(System.Guid assessmentTypeVersionId)
        {
            // Selects the lookup rows first, then turns each row into a full AttributeLookup with
            // one AttributeLookup.Load call per row, so the work grows with the number of lookups;
            // the result is a new List built from those loads.
            var lookupRows = AttributeLookup.SelectByAssessmentTypeVersion(assessmentTypeVersionId);
            return lookupRows.Select(AttributeLookup.Load).ToList();
        }

        /// <summary>
        /// Gets all WoundStateDisplay representations.
        /// </summary>
        /// <returns>WoundStateDisplay representations.</returns>
        public IReadOnlyList<WoundStateDisplay> GetWoundStateDisplays()
        {
            return WoundStateDisplay.SelectAll();
        }

        public IReadOnlyList<AttributeSet> GetAttributeSetsByAttributeSetKey(System.Guid attributeSetKey)
        {
            return AttributeSet.GetAttributeSetsByAttributeSetKey(attributeSetKey);
        }

        public IReadOnlyList<AttributeSet> GetAttributeSetsAssignablePatientNoteAssessmentType(System.Guid assessmentTypeId)
        {
            return AttributeSet.GetAttributeSetsAssignablePatientNoteAssessmentType(assessmentTypeId);
        }

        public IReadOnlyList<AttributeType> GetPublishedAttributeTypesByAssessmentType(System.Guid assessmentTypeId)
        {
            return AttributeType.GetPublishedByAssessmentType(assessmentTypeId);
        }

        /// <summary>
        /// Gets an attribute set.
        /// </summary>
        /// <param name="attributeSetId">The AttributeSet id.</param>
        /// <returns>AttributeSet.</returns>
        public AttributeSet GetAttributeSet(System.Guid attributeSetId)
        {
            // An unknown id returns null before any child collection is queried.
            AttributeSet attributeSet = AttributeSet.Load(attributeSetId);
            if (attributeSet == null)
            {
                return null;
            }

            // AttributeTypes must be set before SetAttributeTypeChildCollections below, because
            // that call receives attributeSet.AttributeTypes.
            attributeSet.Validations = GetAttributeValidationsByAttributeSet(attributeSetId);
            attributeSet.AttributeTypes = GetAttributeTypesByAttributeSet(attributeSetId);

            // Lookups are fetched with includeDeleted set to true, so deleted lookups are also
            // handed to the attribute types. Image capture validations come from one set-level
            // query rather than one query per attribute type.
            var lookups = GetAttributeLookupsByAttributeSet(attributeSetId, true);
            var imageCaptureValidations = GetImageCaptureValidationsByAttributeSet(attributeSetId);
            AttributeType.SetAttributeTypeChildCollections(attributeSet.AttributeTypes, lookups, imageCaptureValidations, Unit.SelectAllClinicallyVisibleToCurrentUser);

            return attributeSet;
        }

        /// <summary>
        /// Gets a list of attribute sets for an assessmentTypeVersion.
        /// </summary>
        /// <param name="assessmentTypeVersionId">The id of the AssessmentTypeVersion</param>
        /// <returns>The AttributeSets.</returns>
        public List<AttributeSet> GetAttributeSets(System.Guid assessmentTypeVersionId)
        {
            return AttributeSet.GetAttributeSets(assessmentTypeVersionId);
        }

        public IReadOnlyList<AttributeSet> GetAttributeSetsByType(AttributeSetType type)
        {
            return AttributeSet.GetAttributeSetsByType(type);
        }

        public IReadOnlyList<ImageCaptureValidation> GetImageCaptureValidations(System.Guid attributeTypeId)
        {
            return ImageCaptureValidation.GetByAttributeType(attributeTypeId);
        }        

        /// <summary>
        /// Gets an AttributeType's generated id (if applicable).
        /// </summary>
        /// <param name="attributeTypeId">The attribute id.</param>
        /// <returns>GeneratedId.</returns>
        public string GetAttributeTypeGeneratedId(System.Guid attributeTypeId)
        {
            // Uses the default includeDeleted of false; when the load returns null, this returns
            // null without calling GetGeneratedId.
            AttributeType attributeType = GetAttributeType(attributeTypeId);
            if (attributeType == null)
            {
                return null;
            }

            // The second argument is true only when the type's AttributeTypeKey equals
            // PatientAttributeTypes.PatientId.
            return AttributeType.GetGeneratedId(attributeTypeId, attributeType.AttributeTypeKey == PatientAttributeTypes.PatientId);
        }       

        /// <summary>
        /// Only GetAttributeSet uses this, to gather the image capture validations for every
        /// attribute type in the set in one call.
        /// </summary>
        private IReadOnlyList<ImageCaptureValidation> GetImageCaptureValidationsByAttributeSet(System.Guid attributeSetId)
        {
            return ImageCaptureValidation.SelectByAttributeSet(attributeSetId);
        }

        /// <summary>
        /// The order of the guards matters. An unchanged name returns silently, compared ignoring
        /// case, so renaming "Depth" to "depth" does nothing. An empty old name also returns
        /// silently. Only after both checks is a blank new name rejected, so renaming from an empty
        /// name to a blank one is a no-op rather than an error.
        /// </summary>
        public static void RenameVariable(string oldVariableName, string newVariableName, System.Guid attributeSetId)
        {
            if (string.Compare(oldVariableName, newVariableName, StringComparison.OrdinalIgnoreCase) == 0 || string.IsNullOrEmpty(oldVariableName))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(newVariableName))
            {
                throw new ArgumentException("Variable name cannot be empty.");
            }

            // The existence and published checks run before any reference is rewritten, so when
            // either throws, no stored text has changed.
            var attributeSet = AttributeSet.Load(attributeSetId);
            if (attributeSet == null)
            {
                throw new ArgumentException("Invalid AttributeSet Id", nameof(attributeSetId));
            }
            if (attributeSet.VersionType == AttributeSetVersionType.Published)
            {
                throw new InvalidOperationException("Cannot rename variable belonging to a published AttributeSet.");
            }

            // The four steps run in this order, and each one saves its own changes as it goes. If
            // a later step throws, the saves already made by earlier steps stay in place.
            UpdateAttributeSetValidationVariableReferences(oldVariableName, newVariableName, attributeSetId);
            // This step is not limited to attributeSetId: it rewrites the organisation-wide
            // ReportFilenameFormat wherever that format holds a matching notes macro.
            UpdateFilenameTemplateOrgSettingVariableReferences(oldVariableName, newVariableName);
            UpdateVisibilityExpressionVariableReferences(oldVariableName, newVariableName, attributeSetId);
            UpdateAssessmentTypeVariableReferences(oldVariableName, newVariableName, attributeSetId);
        }

        private static void UpdateVisibilityExpressionVariableReferences(string oldVariableName, string newVariableName,
            System.Guid attributeSetId)
        {
            // Only attribute types that have a visibility expression are examined, and each
            // changed type is saved on its own.
            var attributeTypes = AttributeType.SelectAttributeTypes(attributeSetId).Where(attr => attr.HasVisibilityExpression);
            foreach (var attributeType in attributeTypes)
            {
                var updatedExpression = UpdateExpression(attributeType.VisibilityExpression, oldVariableName, newVariableName);
                // A null result means the old name was not referenced, so an unchanged attribute
                // type is never saved.
                if (updatedExpression != null)
                {
                    // The new text is written to the row's visibilityExpression field, and Save
                    // then persists it.
                    attributeType.Row.visibilityExpression = updatedExpression;
                    attributeType.Save();
                }
            }
        }

        private static void UpdateAttributeSetValidationVariableReferences(string oldVariableName, string newVariableName,
            System.Guid attributeSetId)
        {
            var validations = AttributeSetValidation.SelectByAttributeSet(attributeSetId);
            foreach (var validation in validations)
            {
                string updatedExpression = UpdateExpression(validation.ValidationExpression, oldVariableName, newVariableName);
                // As with visibility expressions, only validations whose expression referenced the
                // old name are updated and saved.
                if (updatedExpression != null)
                {
                    validation.ValidationExpression = updatedExpression;
                    validation.Save();
                }
            }
        }

        private static void UpdateFilenameTemplateOrgSettingVariableReferences(string oldVariableName,
            string newVariableName)
        {
            // Assigning ReportFilenameFormat is the only write here, and no Save is called in this
            // method, so whether the change is stored depends on the OrganisationSettings setter.
            var updatedMacro = UpdateMacro(OrganisationSettings.Instance.ReportFilenameFormat, oldVariableName, newVariableName);
            if (updatedMacro != null)
            {
                OrganisationSettings.Instance.ReportFilenameFormat = updatedMacro;
            }
        }

        private static void UpdateAssessmentTypeVariableReferences(string oldVariableName,
            string newVariableName, System.Guid attributeSetId)
        {
            // Walks the assessment type versions linked to this set and loads each version through
            // its assessmentTypeVersionFk. Only versions whose ReportNameTemplate held the old
            // notes macro are saved.
            List<AttributeSetAssessmentTypeVersion> assessmentTypeVersions = AttributeSetAssessmentTypeVersion.SelectByAttributeSet(attributeSetId);
            foreach (var assessmentType in assessmentTypeVersions)
            {
                var assessment = global::Silhouette.DataAccess.Domain.AssessmentTypeVersion.Load(assessmentType.Row.assessmentTypeVersionFk);
                var updatedMacro = UpdateMacro(assessment.ReportNameTemplate, oldVariableName, newVariableName);
                if (updatedMacro != null)
                {
                    assessment.ReportNameTemplate = updatedMacro;
                    assessment.Save();
                }
            }
        }

        /// <summary>
        /// Returns null when the expression does not reference the old name, and callers read null
        /// as "leave unchanged and do not save"; otherwise it returns the rewritten expression.
        /// </summary>
        private static string UpdateExpression(string expression, string oldVariableName, string newVariableName)
        {
            if (!Expression.ContainsReferenceToVariable(expression, oldVariableName))
            {
                return null;
            }

            return Expression.ReplaceVariableReference(expression, oldVariableName, newVariableName);
        }

        /// <summary>
        /// Matches only macros identified by "notes" together with the old variable name, and
        /// renames them to "notes" with the new name, so the "notes" part is kept. Null tells
        /// callers that nothing matched.
        /// </summary>
        private static string UpdateMacro(string template, string oldVariableName, string newVariableName)
        {
            if (!TextTemplateStringExpansion.ContainsMacro(template, "notes", oldVariableName))
            {
                return null;
            }

            return TextTemplateStringExpansion.RenameMacro(template, "notes", oldVariableName, "notes", newVariableName);
        }

        public IReadOnlyList<AttributeType> GetPersistentAttributeTypes(Guid assessmentTypeVersionId)
        {
            return AttributeType.GetPersistentAttributeTypes(assessmentTypeVersionId);
        }

        /// <summary>
        /// The whole id collection goes to one AttributeType query rather than one load per id.
        /// </summary>
        public IReadOnlyList<AttributeType> GetAttributeTypesByIds(IReadOnlyCollection<Guid> attributeTypeIds)
        {
            return AttributeType.GetAttributeTypesByIds(attributeTypeIds);
        }
    }
}
