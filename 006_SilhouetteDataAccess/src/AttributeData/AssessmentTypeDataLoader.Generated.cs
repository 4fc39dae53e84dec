/*
 * Loads assessment type definitions from the repositories, assembles them into AssessmentTypeData,
 * and caches the non-draft results in memory. Two concurrent dictionaries share the work. One maps
 * a composite version id (type id plus definition version) to the database Guid. The other maps
 * that Guid to the assembled data. Lookups by composite id resolve the Guid first, then go through
 * GetImpl, which checks the cache and falls back to Load. Drafts are rebuilt on every request, and
 * callers must evict cached entries through the Remove methods after definitions change.
 */
#pragma warning disable

namespace Silhouette.DataAccess.AttributeData
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using DataTypes;
    using Domain;
    using Repositories;

    public class AssessmentTypeDataLoader : IAssessmentTypeDataLoader
    {
        private readonly IAttributeRepository attributeRepository;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly ITimelineSummaryRepository timelineSummaryRepository;

        /// <summary>
        /// Cache keyed by the version's database Guid. Draft versions are not added to it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, AssessmentTypeData> assessmentTypeData = new ConcurrentDictionary<Guid, AssessmentTypeData>();
        /// <summary>
        /// Saves a repository query when resolving a composite id. Entries with DefinitionVersion
        /// -1 are never stored.
        /// </summary>
        private readonly ConcurrentDictionary<AssessmentTypeVersionId, Guid> assessmentTypeIdToDbIdMap = new ConcurrentDictionary<AssessmentTypeVersionId, Guid>();

        public AssessmentTypeDataLoader(
            IAttributeRepository attributeRepository,
            IAssessmentRepository assessmentRepository,
            ITimelineSummaryRepository timelineSummaryRepository)
        {
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.timelineSummaryRepository = timelineSummaryRepository ?? throw new ArgumentNullException(nameof(timelineSummaryRepository));
        }

        /// <summary>
        /// Throws AssessmentDefinitionNotFound, built from the Guid, when GetImpl yields no data.
        /// </summary>
        public AssessmentTypeData Get(Guid assessmentTypeVersionId)
        {
            var data = GetImpl(assessmentTypeVersionId);
            if (data == null)
            {
                throw new AssessmentDefinitionNotFound(assessmentTypeVersionId);
            }

            return data;
        }

        /// <summary>
        /// Returns null only when the type has no active version. If an active version exists but
        /// its definition cannot be loaded, Get throws.
        /// </summary>
        public AssessmentTypeData GetActiveOrNull(Guid assessmentTypeId)
        {
            var activeAssessmentTypeVersion = assessmentRepository.GetActiveAssessmentTypeVersion(assessmentTypeId);
            if (activeAssessmentTypeVersion == null)
            {
                return null;
            }

            return Get(activeAssessmentTypeVersion.Id);
        }

        /// <summary>
        /// Calls Load directly instead of GetImpl, so the draft is read from the repositories on
        /// every call and never enters the cache.
        /// </summary>
        public AssessmentTypeData GetDraft(Guid assessmentTypeId)
        {
            var draftAssessmentTypeVersion = assessmentRepository.GetDraftAssessmentTypeVersion(assessmentTypeId);
            if (draftAssessmentTypeVersion == null)
            {
                // lets create an AssessmentTypeVersionId with draftVersion == -1. We are going to load the draft,
                // and then throw an exception if it's not there, and we need an AssessmentTypeVersionId
                // in order to throw the exception
                throw new AssessmentDefinitionNotFound(new AssessmentTypeVersionId(assessmentTypeId, -1));
            }

            return Load(draftAssessmentTypeVersion.Id);
        }

        /// <summary>
        /// Each note goes through Get, so cached notes are reused and one missing definition throws
        /// for the whole list.
        /// </summary>
        public IReadOnlyList<AssessmentTypeData> GetActivePatientNotes()
        {
            var activeNotes = assessmentRepository.GetActivePatientNoteAssessmentTypeVersions();
            var assessments = new List<AssessmentTypeData>();
            foreach (var note in activeNotes)
            {
                assessments.Add(Get(note.Id));
            }

            return assessments;
        }

        /// <summary>
        /// Evicts only the assembled data. The composite-id map keeps its Guid, so the next lookup
        /// reloads the data under that same Guid.
        /// </summary>
        public void RemoveCachedDefinition(Guid assessmentTypeVersionId)
        {
            assessmentTypeData.TryRemove(assessmentTypeVersionId, out _);
        }

        /// <summary>
        /// Evicts one type's versions. It can only reach the versions that the repository still
        /// lists for that type.
        /// </summary>
        public void RemoveCachedDefinitions(Guid assessmentTypeId)
        {
            var assessmentTypeVersions = assessmentRepository.GetAssessmentTypeVersions(assessmentTypeId);
            foreach (var version in assessmentTypeVersions)
            {
                RemoveCachedDefinition(version.Id);
            }
        }

        /// <summary>
        /// Clears both maps, so every later lookup goes back to the repositories.
        /// </summary>
        public void RemoveCachedDefinitions()
        {
            assessmentTypeData.Clear();
            assessmentTypeIdToDbIdMap.Clear();
        }

        /// <summary>
        /// Example: for (type T, version 3) with no entry in the map, the repository resolves Guid
        /// G and the pair is stored. A later call skips that query and goes straight to GetImpl(G).
        /// For version -1 the repository is queried every time.
        /// </summary>
        public (bool, AssessmentTypeData) TryGet(AssessmentTypeVersionId assessmentTypeVersionId)
        {
            if (!assessmentTypeIdToDbIdMap.TryGetValue(assessmentTypeVersionId, out var id))
            {
                var assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(assessmentTypeVersionId);
                if (assessmentTypeVersion == null)
                {
                    return (false, null);
                }

                id = assessmentTypeVersion.Id;
                if (assessmentTypeVersionId.DefinitionVersion != -1)
                {
                    // TryAdd keeps any entry a concurrent caller added first. Both callers found
                    // the mapping through the same repository lookup.
                    assessmentTypeIdToDbIdMap.TryAdd(assessmentTypeVersionId, assessmentTypeVersion.Id);
                }
            }

            var data = GetImpl(id);
            return (data != null, data);
        }

        public AssessmentTypeData Get(AssessmentTypeVersionId assessmentTypeVersionId)
        {
            // Shares TryGet's path and only turns a failed lookup into
            // AssessmentDefinitionNotFound, carrying the composite id.
            var (success, data) = TryGet(assessmentTypeVersionId);
            if (!success)
            {
                throw new AssessmentDefinitionNotFound(assessmentTypeVersionId);
            }

            return data;
        }

        private AssessmentTypeData GetImpl(Guid assessmentTypeVersionId)
        {
            if (!assessmentTypeData.TryGetValue(assessmentTypeVersionId, out var data))
            {
                data = Load(assessmentTypeVersionId);

                // don't put a Draft AssessmentTypeVersion into the cache
                if (data?.AssessmentTypeVersion.VersionType != AssessmentTypeVersionType.Draft)
                {
                    // TryAdd leaves a concurrent caller's entry in place. Both callers may have
                    // run Load, but the one that lost the race still returns its own instance.
                    assessmentTypeData.TryAdd(assessmentTypeVersionId, data);
                }
            }

            return data;
        }

        /// <summary>
        /// Builds the full definition in a fixed order. Child collections are attached to the
        /// attribute types first, then the types and validations are grouped into sets, then the
        /// data object is created, and wound state flags are filled last. The wound state step
        /// needs the finished data so it can use the set and attribute type lookups.
        /// </summary>
        private AssessmentTypeData Load(Guid assessmentTypeVersionId)
        {
            var version = assessmentRepository.GetAssessmentTypeVersion(assessmentTypeVersionId);
            if (version == null)
            {
                return null;
            }

            var attributes = attributeRepository.GetAttributesByAssessmentTypeVersion(version.Id);
            var lookups = attributeRepository.GetAttributeLookupsByAssessmentTypeVersion(version.Id);
            var urlCaptures = ImageCaptureValidation.SelectByAssessmentTypeVersion(version.Id);

            // fill in the lookups and variable-driven checks for attributes
            AttributeType.SetAttributeTypeChildCollections(attributes, lookups, urlCaptures, Unit.Select);

            // Fetches all set validations once and filters them per set in memory. Each set then
            // gets its validations ordered by EvaluationOrder and its attribute types ordered by
            // orderIndex.
            var setValidations = AttributeSetValidation.Select(false);
            var sets = attributeRepository.GetAttributeSets(version.Id);
            foreach (var set in sets)
            {
                set.Validations = setValidations.Where(validation => validation.AttributeSetFk == set.Id)
                    .OrderBy(validation => validation.EvaluationOrder).ToArray();
                set.AttributeTypes = attributes.Where(type => type.Row.attributeSetFk == set.Id)
                    .OrderBy(type => type.Row.orderIndex).ToArray();
            }

            var summaries = timelineSummaryRepository.GetByAssessmentTypeVersion(version.Id);
            var data = new AssessmentTypeData(version, sets, summaries);

            // fill in wound states
            if (version.AssessmentTypeId == WoundStateConstants.WoundStateAssessmentTypeId
                || version.AssessmentTypeType == AssessmentType.Type.Wound)
            {
                // Displays are fetched once and matched to lookups by AttributeLookupId.
                var displays = attributeRepository.GetWoundStateDisplays();

                // GetWoundStateAttributeType throws if the WoundState set or its attribute type is
                // absent.
                var woundStateAttributeType = data.GetWoundStateAttributeType();
                if (woundStateAttributeType == null)
                {
                    var message = $"Missing the wound state attribute type for AssessmentTypeVersion {version.Id}";
                    throw new InvalidAssessmentDefinitionException(message);
                }

                // Each wound state lookup must match exactly one display. A missing display throws
                // here, and two matching displays make SingleOrDefault throw. The flag is written
                // onto the lookup objects, which are then held in the cache with the rest of the
                // data.
                foreach (var lookup in woundStateAttributeType.Lookups)
                {
                    var woundStateDisplay = displays.SingleOrDefault(wsDisplay => wsDisplay.AttributeLookupId == lookup.Id);
                    if (woundStateDisplay == null)
                    {
                        throw new InvalidAssessmentDefinitionException($"Missing WoundStateDisplay record for Lookup {lookup.Id}");
                    }

                    lookup.IsActiveWoundState = woundStateDisplay.IsActive;
                }
            }

            return data;
        }
    }
}
