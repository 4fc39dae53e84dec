/*
 * Publishes a draft assessment type as a new active version, retires the active version, and
 * reports whether a draft differs from what is active. Publish loads the draft and stops early if
 * nothing changed. Otherwise, inside one read-committed transaction, it demotes the current active
 * version, creates the next numbered version, and links its attribute sets, cloning the modified
 * ones with their types, lookups, validations and search definitions. It then re-enables pending
 * actions and copies timeline summaries. The publishDate and outDatedAssessmentTypeVersions fields
 * are reset per Publish call and read by the helpers, so calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.DataAccess.AttributeData
{
    public sealed class AssessmentTypeVersionPublishService : IAssessmentTypeVersionPublishService
    {
        /// <summary>
        /// Version number used when the assessment type has no earlier non-draft version.
        /// </summary>
        private const int FirstVersionNumber = 1;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IAssessmentActionRepository assessmentActionRepository;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IAttributeRepository attributeRepository;
        private readonly IClock clock;
        private readonly ISearchDefinitionRepository searchDefinitionRepository;
        /// <summary>
        /// Ids of versions demoted during the current Publish call; filled by CloneAssessmentType
        /// and read after commit to evict their cached definitions.
        /// </summary>
        private List<Guid> outDatedAssessmentTypeVersions;
        /// <summary>
        /// One timestamp per Publish call, so the new version's PublishDate, the old version's
        /// RetiredDate and every newly cloned set's PublishDate are all equal.
        /// </summary>
        private DateTime publishDate;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException.
        /// </summary>
        public AssessmentTypeVersionPublishService(IAssessmentRepository assessmentRepository, IAssessmentActionRepository assessmentActionRepository, IAssessmentTypeDataLoader assessmentTypeDataLoader, IAttributeRepository attributeRepository, ISearchDefinitionRepository searchDefinitionRepository, IClock clock)
        {
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.assessmentActionRepository = assessmentActionRepository ?? throw new ArgumentNullException(nameof(assessmentActionRepository));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
            this.searchDefinitionRepository = searchDefinitionRepository ?? throw new ArgumentNullException(nameof(searchDefinitionRepository));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        /// <summary>
        /// Returns NotFound when no draft exists, NoChange when the draft matches the active
        /// definition, and Success otherwise; an exception from any publish step escapes before
        /// Commit is reached.
        /// </summary>
        public AssessmentTypeVersionPublishResult Publish(Guid assessmentTypeId)
        {
            AssessmentTypeData draftDefinition;

            try
            {
                draftDefinition = assessmentTypeDataLoader.GetDraft(assessmentTypeId);
            }
            catch (AssessmentDefinitionNotFound)
            {
                return AssessmentTypeVersionPublishResult.NotFound;
            }

            // This comparison runs before the transaction is opened, so an unchanged draft never
            // starts one.
            if (NoChangesToPublish(draftDefinition))
            {
                return AssessmentTypeVersionPublishResult.NoChange;
            }

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // Both fields are reassigned on every call so values from an earlier publish do
                // not leak into this one.
                publishDate = clock.GetCurrentInstant().ToDateTimeUtc();
                outDatedAssessmentTypeVersions = new List<Guid>();
                // This must be read before cloning, because cloning resets the draft sets'
                // VersionType to DraftNotModified.
                var woundStateAttributeSetChanged = WoundStateStateAttributeSetHasChanges(draftDefinition);

                CloneAssessmentType(draftDefinition);

                if (woundStateAttributeSetChanged)
                {
                    // The wound-state assessment type gets its own new version in the same
                    // transaction and with the same publishDate.
                    PublishNewWoundStateAssessmentTypeVersion();
                }

                transaction.Commit();
            }

            // Eviction runs only after a successful commit; if a step throws, cached definitions
            // stay untouched.
            RemoveOutDatedDefinitionsFromCache();
            return AssessmentTypeVersionPublishResult.Success;
        }

        /// <summary>
        /// True when there is no active version or the draft differs from it; false when no draft
        /// exists.
        /// </summary>
        public bool DraftIsModified(Guid assessmentTypeId)
        {
            try
            {
                var draft = assessmentTypeDataLoader.GetDraft(assessmentTypeId);
                return !NoChangesToPublish(draft);
            }
            catch (AssessmentDefinitionNotFound)
            {
                return false;
            }
        }

        /// <summary>
        /// Moves the active version to Previous with the current time as RetiredDate. The early
        /// returns leave the using block without calling Commit. Unlike Publish, this does not
        /// evict cached definitions.
        /// </summary>
        public AssessmentTypeRetiredResult Retire(Guid assessmentTypeId)
        {
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                var assessmentType = assessmentRepository.GetAssessmentType(assessmentTypeId, false);
                if (assessmentType == null)
                {
                    return AssessmentTypeRetiredResult.NotFound;
                }

                var activeVersion = assessmentRepository.GetActiveAssessmentTypeVersion(assessmentTypeId);
                if (activeVersion == null)
                {
                    return AssessmentTypeRetiredResult.NoActiveVersion;
                }

                activeVersion.VersionType = AssessmentTypeVersionType.Previous;
                activeVersion.RetiredDate = clock.GetCurrentInstant().ToDateTimeUtc();
                activeVersion.Save(true);
                transaction.Commit();
            }

            return AssessmentTypeRetiredResult.Success;
        }

        /// <summary>
        /// A draft with no active counterpart always counts as changed, so a first publish is never
        /// skipped.
        /// </summary>
        private bool NoChangesToPublish(AssessmentTypeData draftAssessmentDefinition)
        {
            var activeAssessmentDefinition = assessmentTypeDataLoader.GetActiveOrNull(draftAssessmentDefinition.AssessmentTypeVersion.AssessmentTypeId);

            if (activeAssessmentDefinition == null)
            {
                return false;
            }

            // SequenceEqual is order-sensitive, so reordering sets counts as a change: active keys
            // [A,B] against draft keys [B,A] gives false.
            var allDraftSetsHaveActiveCounterparts = activeAssessmentDefinition.Sets.Select(@set => @set.AttributeSetKey).SequenceEqual(
                draftAssessmentDefinition.Sets.Select(@set=> @set.AttributeSetKey));

            var allDraftSetsAreNotModified = draftAssessmentDefinition.Sets.All(@set => @set.VersionType == AttributeSetVersionType.DraftNotModified);
            // Only Name and Description are compared; the report template fields are not part of
            // this check.
            var assessmentDetailsMatch = AssessmentTypesAreSame(draftAssessmentDefinition.AssessmentTypeVersion, activeAssessmentDefinition.AssessmentTypeVersion);
            if (!allDraftSetsAreNotModified || !allDraftSetsHaveActiveCounterparts || !assessmentDetailsMatch)
            {
                return false;
            }

            // Even when every set is unmodified, a newer published copy of a set key means the
            // active version links an older set, so a republish is needed to pick it up.
            foreach (var draftSet in draftAssessmentDefinition.Sets)
            {
                var currentActive = activeAssessmentDefinition.GetAttributeSetByAttributeSetKey(draftSet.AttributeSetKey);
                var activeValidSetLink = GetActiveAttributeSet(draftSet);

                if (currentActive.Id != activeValidSetLink.Id)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only for Wound assessment types whose wound-state attribute set is DraftModified.
        /// </summary>
        private static bool WoundStateStateAttributeSetHasChanges(AssessmentTypeData draftAssessmentDefinition)
        {
            return draftAssessmentDefinition.AssessmentTypeVersion.AssessmentTypeType == AssessmentType.Type.Wound &&
                   draftAssessmentDefinition.GetWoundStateAttributeSet().VersionType == AttributeSetVersionType.DraftModified;
        }

        /// <summary>
        /// Loads the draft of the fixed wound-state assessment type and runs the same clone,
        /// sharing publishDate and the outdated-version list.
        /// </summary>
        private void PublishNewWoundStateAssessmentTypeVersion()
        {
            var woundStateAssessmentDraft = assessmentTypeDataLoader.GetDraft(WoundStateConstants.WoundStateAssessmentTypeId);
            CloneAssessmentType(woundStateAssessmentDraft);
        }

        /// <summary>
        /// Marks the version Previous and stamps it with the shared publishDate.
        /// </summary>
        private void MarkExistingActiveAssessmentTypeVersionAsPrevious(Guid assessmentTypeVersionId)
        {
            var existingAssessmentDetails = assessmentRepository.GetAssessmentTypeVersion(assessmentTypeVersionId);
            existingAssessmentDetails.VersionType = AssessmentTypeVersionType.Previous;
            existingAssessmentDetails.RetiredDate = publishDate;
            existingAssessmentDetails.Save(true);
        }

        /// <summary>
        /// Creates and saves the new Active version, copying name, description and report settings.
        /// It is saved first because the set links and timeline summaries reference its Id.
        /// </summary>
        private AssessmentTypeVersion CreateAssessmentTypeVersion(AssessmentTypeData assessmentTypeData, int newVersionNumber)
        {
            var newAssessmentTypeVersion = AssessmentTypeVersion.CreateNew(
                assessmentTypeData.AssessmentTypeVersion.AssessmentTypeId,
                newVersionNumber,
                AssessmentTypeVersionType.Active,
                assessmentTypeData.AssessmentTypeVersion.Name,
                assessmentTypeData.AssessmentTypeVersion.Description);

            newAssessmentTypeVersion.ReportNameTemplate = assessmentTypeData.AssessmentTypeVersion.ReportNameTemplate;
            newAssessmentTypeVersion.ReportTemplateId = assessmentTypeData.AssessmentTypeVersion.ReportTemplateId;
            newAssessmentTypeVersion.PublishDate = publishDate;

            newAssessmentTypeVersion.Save(true);
            return newAssessmentTypeVersion;
        }

        /// <summary>
        /// Number rule: with an active version 3, that version is retired and the new one becomes
        /// 4. Without an active version, the next number comes from the highest non-draft version.
        /// Sets are cloned before the timeline summaries because those look up attributes of the
        /// new version.
        /// </summary>
        private void CloneAssessmentType(AssessmentTypeData draftDefinition)
        {
            var newVersionNumber = FirstVersionNumber;

            var activeAssessmentDefinitionVersion = assessmentRepository.GetActiveAssessmentTypeVersion(draftDefinition.AssessmentTypeVersion.AssessmentTypeId);
            if (activeAssessmentDefinitionVersion != null)
            {
                MarkExistingActiveAssessmentTypeVersionAsPrevious(activeAssessmentDefinitionVersion.Id);
                newVersionNumber = activeAssessmentDefinitionVersion.DefinitionVersion + 1;
                outDatedAssessmentTypeVersions.Add(activeAssessmentDefinitionVersion.Id);
            }
            else
            {
                newVersionNumber = FindNextVersionNumberWhenNoActiveVersion(draftDefinition);
            }

            var newAssessmentTypeVersion = CreateAssessmentTypeVersion(draftDefinition, newVersionNumber);
            CloneAttributeSets(newAssessmentTypeVersion, draftDefinition);
            UpdateAssessmentActions(draftDefinition.AssessmentTypeVersion.AssessmentTypeId, newVersionNumber);
            CloneTimelineSummary(newAssessmentTypeVersion, draftDefinition);
        }

        /// <summary>
        /// Maps each draft summary's attribute type, by AttributeTypeKey, to the matching attribute
        /// of the new version. It throws if the draft type id is unknown or no new attribute has
        /// that key, and SingleOrDefault also throws when several share the key.
        /// </summary>
        private void CloneTimelineSummary(AssessmentTypeVersion newAssessmentTypeVersion, AssessmentTypeData draftDefinition)
        {
            var newTimelineAttributes = attributeRepository.GetAttributesByAssessmentTypeVersion(newAssessmentTypeVersion.Id);
            foreach (var draftTimelineAttribute in draftDefinition.TimelineSummaries)
            {
                if (!draftDefinition.TryGetAttributeType(draftTimelineAttribute.AttributeTypeId, out var draftAttributeType))
                {
                    throw new InvalidOperationException($"Draft attributeTypeId must be valid: {draftTimelineAttribute.AttributeTypeId}");
                }
               
                var newAttributeType =
                    newTimelineAttributes.SingleOrDefault(x =>
                        x.AttributeTypeKey == draftAttributeType.AttributeTypeKey) ??
                    throw new InvalidOperationException(
                        $"Failed to find new display AttributeType with key {draftAttributeType.AttributeTypeKey}");

                var timelineSummary = TimelineSummary.CreateNew(
                    newAssessmentTypeVersion.Id,
                    newAttributeType.Id,
                    draftTimelineAttribute.Label,
                    draftTimelineAttribute.Row.orderIndex);
                timelineSummary.Save(true);
            }
        }

        /// <summary>
        /// Skips drafts and takes the highest remaining number plus one. For example, with versions
        /// 1 (Draft), 2 and 3 (Previous) it returns 4; if only drafts exist, it returns 1.
        /// </summary>
        private int FindNextVersionNumberWhenNoActiveVersion(AssessmentTypeData draftDefinition)
        {
            var versions = assessmentRepository.GetAssessmentTypeVersions(draftDefinition.AssessmentTypeVersion.AssessmentTypeId)
                .Where(at => at.VersionType != AssessmentTypeVersionType.Draft)
                .ToList();
            if (versions.Any())
            {
                var maxInactiveVersion = versions.Max(at => at.DefinitionVersion);
                
                return maxInactiveVersion + 1;
            }

            return FirstVersionNumber;
        }

        /// <summary>
        /// Only actions marked DisabledEnableOnNextPublish change: they become Enabled and take the
        /// new version number as MinDefinitionVersion. Every other status is left as is.
        /// </summary>
        private void UpdateAssessmentActions(Guid assessmentTypeId, int newVersionNumber)
        {
            var actions = assessmentActionRepository.GetByAssessmentType(assessmentTypeId, false);
            foreach (var action in actions)
            {
                if (action.Status == AssessmentActionStatus.DisabledEnableOnNextPublish)
                {
                    action.Status = AssessmentActionStatus.Enabled;
                    action.MinDefinitionVersion = newVersionNumber;
                    action.Save(true);
                }
            }
        }

        private void CloneAttributeSets(AssessmentTypeVersion newAssessmentTypeVersion, AssessmentTypeData draftDefinition)
        {
            // Link order starts at 1 and follows the order of the draft's sets.
            var orderIndex = 1;
            foreach (var draftSet in draftDefinition.Sets)
            {
                CloneDraftAttributeSet(newAssessmentTypeVersion, orderIndex, draftSet);
                orderIndex++;
            }
        }

        /// <summary>
        /// Copies each draft set validation onto the new set. A display attribute type is remapped
        /// from the draft type's id, through its key, to the new type with that key, and a missing
        /// match at either step throws.
        /// </summary>
        private void CloneAttributeSetValidations(
            AttributeSet draftSet, AttributeSet activeSet, IReadOnlyList<AttributeType> newAttributeTypes)
        {
            foreach (var draftSetValidation in draftSet.Validations)
            {
                var setValidation = AttributeSetValidation.CreateNew();
                // The row is cloned and given a new id so the save inserts a new row instead of
                // overwriting the draft's.
                setValidation.Row = draftSetValidation.Row.Clone(false);
                setValidation.Row.id = Guid.NewGuid();
                setValidation.AttributeSetFk = activeSet.Id;

                if (draftSetValidation.DisplayAttributeTypeId.HasValue)
                {
                    var draftAttributeType = draftSet.AttributeTypes.SingleOrDefault(attributeType =>
                        attributeType.Id == draftSetValidation.DisplayAttributeTypeId.Value);

                    if (draftAttributeType == null)
                    {
                        throw new InvalidOperationException($"Failed to find display AttributeType {draftSetValidation.DisplayAttributeTypeId.Value}");
                    }

                    var newAttributeType = newAttributeTypes.SingleOrDefault(attributeType =>
                        attributeType.AttributeTypeKey == draftAttributeType.AttributeTypeKey);

                    if (newAttributeType == null)
                    {
                        throw new InvalidOperationException(
                            $"Failed to find new display AttributeType with key {draftAttributeType.AttributeTypeKey}");
                    }
                    
                    setValidation.DisplayAttributeTypeId = newAttributeType.Id;
                }

                setValidation.Save(true);
            }
        }

        /// <summary>
        /// After linking, the draft set is reset to DraftNotModified, so the next publish reuses
        /// this published copy unless the set is edited again.
        /// </summary>
        private void CloneDraftAttributeSet(AssessmentTypeVersion newAssessmentTypeVersion, int orderIndex, AttributeSet draftSet)
        {
            var activeSet = GetOrCreateActiveAttributeSet(draftSet);
            LinkAttributeSet(newAssessmentTypeVersion.Id, activeSet.Id, orderIndex);
            draftSet.VersionType = AttributeSetVersionType.DraftNotModified;
            draftSet.Save();
        }

        /// <summary>
        /// A DraftModified set becomes a fresh published clone, and a DraftNotModified set reuses
        /// its latest published copy. Any other VersionType, such as a link to a published set,
        /// throws.
        /// </summary>
        private AttributeSet GetOrCreateActiveAttributeSet(AttributeSet draftSet)
        {
            if (draftSet.VersionType == AttributeSetVersionType.DraftModified)
            {
                return CloneAttributeSet(draftSet);
            }

            if (draftSet.VersionType == AttributeSetVersionType.DraftNotModified)
            {
                var activeSet = GetActiveAttributeSet(draftSet);

                if (activeSet == null)
                {
                    throw new InvalidOperationException($"There are no published versions of AttributeSet: {draftSet.Id}");
                }

                return activeSet;
            }

            throw new InvalidOperationException($"Draft assessment should not contain link to published AttributeSet: {draftSet.Id}");
        }

        /// <summary>
        /// Among Published sets with this key that carry a PublishDate, returns the latest one;
        /// returns null when there are none.
        /// </summary>
        private AttributeSet GetActiveAttributeSet(AttributeSet draftSet)
        {
            var loadedSets = attributeRepository.GetAttributeSetsByAttributeSetKey(draftSet.AttributeSetKey);
            var activeSet = loadedSets.Where(set => set.VersionType == AttributeSetVersionType.Published && set.PublishDate.HasValue)
                .OrderByDescending(set => set.PublishDate.Value)
                .FirstOrDefault();
            return activeSet;
        }

        /// <summary>
        /// Copies each draft attribute type into the given set with a new id and returns the
        /// copies, which callers use to remap references by key.
        /// </summary>
        private IReadOnlyList<AttributeType> CloneAttributeTypes(AttributeSet draftSet, AttributeSet activeSet)
        {
            // Wound-state displays are loaded once per attribute type, and only for the
            // wound-state key. Each copied lookup whose draft lookup has a display gets a copied
            // display pointing at the new lookup.
            void CloneAttributeLookups(AttributeType draftAttributeType, AttributeType activeAttributeType)
            {
                IReadOnlyList<WoundStateDisplay> woundStateDisplays = null;
                var isWoundState = draftAttributeType.AttributeTypeKey == WoundStateConstants.WoundStateAttributeTypeKey;
                if (isWoundState)
                {
                    woundStateDisplays = attributeRepository.GetWoundStateDisplays();
                }

                foreach (var draftAttributeLookup in draftAttributeType.Lookups)
                {
                    var attributeLookup = AttributeLookup.CreateNew(activeAttributeType.Id, true);
                    attributeLookup.Row = draftAttributeLookup.Row.Clone(false);
                    attributeLookup.Row.id = Guid.NewGuid();
                    attributeLookup.AttributeTypeFk = activeAttributeType.Id;
                    attributeLookup.Save();

                    if (isWoundState)
                    {
                        var draftWoundStateDisplay =
                            woundStateDisplays?.FirstOrDefault(wsDisplay =>
                                wsDisplay.AttributeLookupId == draftAttributeLookup.Id);

                        if (draftWoundStateDisplay != null)
                        {
                            var attributeLookupWoundStateDisplay = WoundStateDisplay.CreateNew(attributeLookup.Id,
                                draftAttributeLookup.IsActiveWoundState);
                            attributeLookupWoundStateDisplay.Row = draftWoundStateDisplay.Row.Clone(false);
                            attributeLookupWoundStateDisplay.Row.id = Guid.NewGuid();
                            attributeLookupWoundStateDisplay.AttributeLookupId = attributeLookup.Id;
                            attributeLookupWoundStateDisplay.Save(true);
                        }
                    }
                }
            }

            // Copies each image-capture validation with a new id and points it at the new
            // attribute type.
            void CloneImageCaptureValidations(AttributeType draftAttributeType, AttributeType activeAttributeType)
            {
                foreach (var validation in draftAttributeType.ImageCaptureValidations)
                {
                    var imageCaptureValidation = ImageCaptureValidation.CreateNew(activeAttributeType.Id);
                    imageCaptureValidation.Row = validation.Row.Clone(false);
                    imageCaptureValidation.Row.id = Guid.NewGuid();
                    imageCaptureValidation.Row.attributeTypeFk = activeAttributeType.Id;
                    imageCaptureValidation.Save(true);
                }
            }

            var newAttributeTypes = new List<AttributeType>();
            foreach (var draftAttributeType in draftSet.AttributeTypes)
            {
                var attributeType = AttributeType.CreateNew(activeSet.Id);
                attributeType.Row = draftAttributeType.Row.Clone(false);
                attributeType.Row.id = Guid.NewGuid();
                attributeType.AttributeSetFk = activeSet.Id;
                attributeType.Save(true);
                newAttributeTypes.Add(attributeType);

                // Select lists also copy their lookups, and image-capture types copy their
                // validations; other data types copy only the type row.
                if (draftAttributeType.DataType.IsSelectList())
                {
                    CloneAttributeLookups(draftAttributeType, attributeType);
                }
                else if (draftAttributeType.DataType == AttributeTypeDataType.ImageCapture)
                {
                    CloneImageCaptureValidations(draftAttributeType, attributeType);
                }
            }

            return newAttributeTypes;
        }

        /// <summary>
        /// Creates the link row that places an attribute set at the given position within an
        /// assessment type version.
        /// </summary>
        private void LinkAttributeSet(Guid attributeSetVersionId, Guid attributeSetId, int orderIndex)
        {
            var link = AttributeSetAssessmentTypeVersion.CreateNew(attributeSetVersionId, attributeSetId, orderIndex);
            link.Save();
        }

        /// <summary>
        /// The new set is saved first so its Id exists for the copied types. Types are cloned
        /// before validations because validations are remapped onto them, and search definitions
        /// are updated last.
        /// </summary>
        private AttributeSet CloneAttributeSet(AttributeSet draftSet)
        {
            var newSet = AttributeSet.CreateNew();
            newSet.Row = draftSet.Row.Clone(false);
            newSet.Row.id = Guid.NewGuid();
            newSet.VersionType = AttributeSetVersionType.Published;
            newSet.PublishDate = publishDate;
            newSet.Save(true);

            var newAttributeTypes = CloneAttributeTypes(draftSet, newSet);
            CloneAttributeSetValidations(draftSet, newSet, newAttributeTypes);
            UpdateSearchDefinitionsIfRequired(newSet);

            return newSet;
        }

        /// <summary>
        /// Points each search definition tied to this set key at the new set's type with the same
        /// key and clears its deleted flag. When no such type exists, the definition is
        /// soft-deleted.
        /// </summary>
        private void UpdateSearchDefinitionsIfRequired(AttributeSet newAttributeSet)
        {
            var relatedDefinitions = searchDefinitionRepository.GetRelatedToAttributeSet(newAttributeSet.AttributeSetKey);
            if (!relatedDefinitions.Any())
            {
                return;
            }

            var newAttributeTypes = attributeRepository.GetAttributeTypesByAttributeSet(newAttributeSet.Id, false);
            foreach (var definition in relatedDefinitions)
            {
                var relatedAttributeType = attributeRepository.GetAttributeType(definition.AttributeTypeId, true);

                var newDefinitionAttributeType = newAttributeTypes
                    .SingleOrDefault(attributeType =>
                        attributeType.AttributeTypeKey == relatedAttributeType.AttributeTypeKey);

                if (newDefinitionAttributeType != null)
                {
                    definition.AttributeTypeId = newDefinitionAttributeType.Id;
                    definition.Row.isDeleted = false;
                    definition.Save(true);
                }
                else
                {
                    //Do not reset isDeleted on a definition that is already in the recycle bin
                    if (!definition.Row.isDeleted)
                    {
                        //Attribute type no longer exists in latest draft, soft delete every search definition that uses it
                        definition.Delete(false);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the cached definitions of versions demoted during this publish, so later loads
        /// read the new data.
        /// </summary>
        private void RemoveOutDatedDefinitionsFromCache()
        {
            foreach (var outDatedAssessmentTypeVersionId in outDatedAssessmentTypeVersions)
            {
                assessmentTypeDataLoader.RemoveCachedDefinition(outDatedAssessmentTypeVersionId);
            }
        }

        /// <summary>
        /// Two versions count as the same when only Name and Description match; other fields are
        /// ignored.
        /// </summary>
        private bool AssessmentTypesAreSame(AssessmentTypeVersion draft, AssessmentTypeVersion active)
        {
            return draft.Name == active.Name && draft.Description == active.Description;
        }
    }
}
