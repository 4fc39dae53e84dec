/*
 * Serves assessment type definitions to API callers. It reads published or draft versions from the
 * assessment repository and maps them to DTOs, creates and edits draft definitions, reorders
 * types, and hard-deletes types that were never published. Publishing and retiring are handed to
 * the publish service. Each write runs in the same order: validation (the injected validator plus
 * the report name template check through the condition service), then changes inside a
 * ReadCommitted DatabaseTransaction, then cache eviction on the data loader where needed, and
 * finally a re-read through Get so the caller receives the stored state. Publish and Retire turn
 * the publish service's outcome into operation results and send client notifications only on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Silhouette.Api.AssessmentDefinitions;
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Api.Admin;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using OperationStatus = Silhouette.Common.OperationHandling.OperationStatus;


namespace Silhouette.Api.AssessmentType
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    public class AssessmentTypeService : IAssessmentTypeService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AssessmentTypeService));

        /// <summary>
        /// Retire rejects these type ids before the publish service is called, so the patient
        /// details, encounter, order and wound state types stay active whatever the publish service
        /// would allow.
        /// </summary>
        private static readonly List<Guid> AssessmentTypeIdsThatCannotBeRetired = new List<Guid>
                                                                                   {
                                                                                       PatientDetailsIds.DetailsAssessmentTypeId,
                                                                                       DataAccessConstants.EncounterAssessmentTypeId,
                                                                                       DataAccessConstants.OrderAssessmentTypeId,
                                                                                       WoundStateConstants.WoundStateAssessmentTypeId
                                                                                   };
        
        private readonly IAssessmentActionService assessmentActionService;
        private readonly IAttributeRepository attributeRepository;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IRoleRepository roleRepository;
        private readonly IAssessmentActionConditionService conditionService;
        private readonly IAssessmentTypeValidator assessmentTypeValidator;
        private readonly IAssessmentTypeVersionPublishService publishService;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IClientNotification clientNotification;
        private readonly IAssessmentTypeMapper assessmentTypeMapper;
        private readonly ITimelineSummaryRepository timelineSummaryRepository;
        
        /// <summary>
        /// Every collaborator is required and a null one throws ArgumentNullException here, so no
        /// method needs to null-check its fields.
        /// </summary>
        public AssessmentTypeService(IAssessmentRepository assessmentRepository, IAssessmentActionConditionService conditionService, IRoleRepository roleRepository, IAssessmentActionService assessmentActionService, IAttributeRepository attributeRepository, IAssessmentTypeValidator assessmentTypeValidator, IAssessmentTypeVersionPublishService publishService, IAssessmentTypeDataLoader assessmentTypeDataLoader, IClientNotification clientNotification, IAssessmentTypeMapper assessmentTypeMapper, ITimelineSummaryRepository timelineSummaryRepository)
        {
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.roleRepository = roleRepository ?? throw new ArgumentNullException(nameof(roleRepository));
            this.assessmentActionService = assessmentActionService ?? throw new ArgumentNullException(nameof(assessmentActionService));
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
            this.conditionService = conditionService ?? throw new ArgumentNullException(nameof(conditionService));
            this.assessmentTypeValidator = assessmentTypeValidator ?? throw new ArgumentNullException(nameof(assessmentTypeValidator));
            this.publishService = publishService ?? throw new ArgumentNullException(nameof(publishService));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.clientNotification = clientNotification ?? throw new ArgumentNullException(nameof(clientNotification));
            this.assessmentTypeMapper = assessmentTypeMapper ?? throw new ArgumentNullException(nameof(assessmentTypeMapper));
            this.timelineSummaryRepository = timelineSummaryRepository ?? throw new ArgumentNullException(nameof(timelineSummaryRepository));
        }

        /// <summary>
        /// Picks the published or the draft version list, drops the wound state type, sorts by
        /// OrderIndex and maps each version. Statistics are mapped only when includeStatistics is
        /// true; otherwise the mapper gets None.
        /// </summary>
        public IOperationResult<IList<AssessmentTypeDto>> GetAll(AssessmentTypeVersionType versionType, bool includeStatistics = false)
        {
            // This predicate is the only place that hides the wound state type, so it never
            // appears in GetAll, while the other lookups in this class still return it.
            bool SelectorFunc(AssessmentTypeVersion type) => type.AssessmentTypeId != WoundStateConstants.WoundStateAssessmentTypeId;
            
            IEnumerable<AssessmentTypeVersion> assessmentTypeVersions;
            switch (versionType)
            {
                case AssessmentTypeVersionType.Published:
                    assessmentTypeVersions = assessmentRepository.GetActiveAssessmentTypeVersions();
                    break;
                case AssessmentTypeVersionType.Draft:
                    assessmentTypeVersions = assessmentRepository.GetDraftAssessmentTypeVersions();
                    break;
                default:
                    // Any versionType other than Published or Draft, such as an undefined integer
                    // cast to the enum, gives InvalidParameter rather than an empty list.
                    return OperationResult<IList<AssessmentTypeDto>>.Error(OperationStatus.InvalidParameter,"Invalid versiontype requested.");
            }
            
            AssessmentTypeMapperOptions options = includeStatistics ? AssessmentTypeMapperOptions.Statistics : AssessmentTypeMapperOptions.None;
            // LINQ OrderBy is stable, so versions with equal OrderIndex keep the order in which
            // the repository returned them.
            var assessmentTypes = assessmentTypeVersions
                .Where(SelectorFunc)
                .OrderBy(type => type.OrderIndex)
                .Select(type => assessmentTypeMapper.Map(type, options))
                .ToList();

            return OperationResult<IList<AssessmentTypeDto>>.Ok(assessmentTypes);
        }

        /// <summary>
        /// Returns every stored version of one type, lowest DefinitionVersion first, mapped without
        /// attribute sets or statistics. Unlike GetForAttributeSet, an empty result is reported as
        /// NotFound.
        /// </summary>
        public IOperationResult<IList<AssessmentTypeDto>> GetByAssessmentTypeId(Guid assessmentTypeId)
        {
            var assessmentTypes = assessmentRepository
                                  .GetAssessmentTypeVersions(assessmentTypeId)
                                  .OrderBy(atv => atv.DefinitionVersion)
                                  .Select(type => assessmentTypeMapper.Map(type, AssessmentTypeMapperOptions.None))
                                  .ToList();

            if (!assessmentTypes.Any())
            {
                return OperationResult<IList<AssessmentTypeDto>>.Error(OperationStatus.NotFound);
            }

            return OperationResult<IList<AssessmentTypeDto>>.Ok(assessmentTypes);
        }
        
        /// <summary>
        /// Orders by the numeric value of the type enum, then OrderIndex, then DefinitionVersion,
        /// so types of one kind are grouped together. An attribute set with no linked versions
        /// yields Ok with an empty list, not NotFound.
        /// </summary>
        public IOperationResult<IList<AssessmentTypeDto>> GetForAttributeSet(Guid attributeSetId)
        {
            var assessmentTypes = assessmentRepository
                .GetAssessmentTypeVersionsByAttributeSet(attributeSetId)
                .OrderBy(type => (int) type.AssessmentTypeType)
                .ThenBy(type => type.OrderIndex)
                .ThenBy(type => type.DefinitionVersion)
                .Select(type => assessmentTypeMapper.Map(type, AssessmentTypeMapperOptions.None))
                .ToList();
            return OperationResult<IList<AssessmentTypeDto>>.Ok(assessmentTypes);
        }

        /// <summary>
        /// A missing version is not checked here; CreateAssessmentTypeDto turns a null lookup into
        /// NotFound.
        /// </summary>
        public IOperationResult<AssessmentTypeDto> Get(AssessmentTypeVersionId assessmentTypeVersionId)
        {
            var assessmentType = assessmentRepository.GetAssessmentTypeVersion(assessmentTypeVersionId);
            return CreateAssessmentTypeDto(assessmentType);
        }
        
        /// <summary>
        /// A filter that is null or fails IsValid is rejected before any lookup. After that, an
        /// explicit DefinitionVersion takes priority over Type. For example, DefinitionVersion 3
        /// with Type Draft loads version 3 whether or not that version is a draft.
        /// </summary>
        public IOperationResult<AssessmentTypeDto> Get(Guid assessmentTypeId, GetAssessmentTypeFilter filter)
        {
            if (filter == null || !filter.IsValid())
            {
                return OperationResult<AssessmentTypeDto>.Error(OperationStatus.InvalidParameter, "Invalid filter provided.");
            } 
            
            AssessmentTypeVersion assessmentTypeVersion;
            if (filter.DefinitionVersion.HasValue)
            {
                var assessmentTypeVersionId = new AssessmentTypeVersionId(assessmentTypeId, filter.DefinitionVersion.Value);
                assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(assessmentTypeVersionId);
            }
            else if (filter.Type == AssessmentTypeVersionType.Published)
            {
                assessmentTypeVersion = assessmentRepository.GetActiveAssessmentTypeVersion(assessmentTypeId);
            }
            else if (filter.Type == AssessmentTypeVersionType.Draft)
            {
                assessmentTypeVersion = assessmentRepository.GetDraftAssessmentTypeVersion(assessmentTypeId);
            }
            else
            {
                // Reached when the filter passes IsValid but has neither a definition version nor
                // a Published or Draft type.
                return OperationResult<AssessmentTypeDto>.Error(OperationStatus.InvalidParameter, "Invalid filter provided.");
            }

            return CreateAssessmentTypeDto(assessmentTypeVersion);
        }

        /// <summary>
        /// Shared final step of both Get overloads. A null version becomes NotFound. Otherwise
        /// attribute sets are always mapped, and drafts also get statistics through the flags |=
        /// below. For example, a published version maps with AttributeSets only, while a draft maps
        /// with AttributeSets and Statistics.
        /// </summary>
        private IOperationResult<AssessmentTypeDto> CreateAssessmentTypeDto(AssessmentTypeVersion assessmentTypeVersion)
        {
            if (assessmentTypeVersion == null)
            {
                return OperationResult<AssessmentTypeDto>.Error(OperationStatus.NotFound);
            }
            
            var assessmentTypeMapperOptions = AssessmentTypeMapperOptions.AttributeSets;
            if (assessmentTypeVersion.IsDraft())
            {
                assessmentTypeMapperOptions |= AssessmentTypeMapperOptions.Statistics;
            }
            return OperationResult<AssessmentTypeDto>.Ok(assessmentTypeMapper.Map(assessmentTypeVersion, assessmentTypeMapperOptions));
        }
        
        /// <summary>
        /// Checks run in a fixed order before the transaction: Id present, validator, version
        /// found, owning type found, report name template, and attribute-set rule. Drafts may
        /// change the name, description, type flags and linked sets. Published versions may change
        /// only the report template id and the report name template. Cache eviction and the re-read
        /// happen after Commit.
        /// </summary>
        public IOperationResult<AssessmentTypeDto> Update(AssessmentTypeDto assessmentTypeDto)
        {
            if (assessmentTypeDto.Id == null)
            {
                return OperationResult<AssessmentTypeDto>.Error(OperationStatus.InvalidParameter, "Please provide an assessment id.");    
            }

            var assessmentTypeErrors = assessmentTypeValidator.Validate(assessmentTypeDto);
            if (assessmentTypeErrors.Any())
            {
                return OperationResult<AssessmentTypeDto>.Error(OperationStatus.InvalidParameter, assessmentTypeErrors.ToArray());    
            }

            var assessmentTypeVersionId = assessmentTypeDto.GetAssessmentTypeVersionId();
            var assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(assessmentTypeVersionId);
            if (assessmentTypeVersion == null)
            {
                return OperationResult<AssessmentTypeDto>.Error(OperationStatus.NotFound);    
            }

            // The version row alone is not enough; drafts also write fields that live on the
            // owning type, so a missing type is reported as NotFound.
            var assessmentType = assessmentRepository.GetAssessmentType(assessmentTypeVersion.AssessmentTypeId, false);
            if (assessmentType == null)
            {
                return OperationResult<AssessmentTypeDto>.Error(OperationStatus.NotFound);
            }

            var errors = ValidateReportNameTemplate(assessmentTypeDto);
            if (errors.Any())
            {
                return OperationResult<AssessmentTypeDto>.Error(OperationStatus.InvalidParameter, errors.ToArray());
            }

            var isDraft = assessmentTypeVersion.VersionType == AssessmentTypeVersionType.Draft;

            // Null AttributeSets means leave the links unchanged, so a published version can still
            // be saved when the caller omits them. Sending any array, even an empty one, for a
            // non-draft is rejected here, before the transaction opens.
            if (!isDraft && assessmentTypeDto.AttributeSets != null)
            {
                return OperationResult<AssessmentTypeDto>.Error(OperationStatus.InvalidParameter, "Chart Categories can only be updated for draft assessments.");
            }
            
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // For drafts, an empty array removes every removable link. If UpdateAttributeSets
                // fails, the return leaves the using block without Commit, so the deletes and
                // saves already made in that call are not committed by this method.
                if (isDraft && assessmentTypeDto.AttributeSets != null)
                {
                    (bool success, string error) = UpdateAttributeSets(assessmentTypeDto, assessmentTypeVersion);
                    if (!success)
                    {
                        return OperationResult<AssessmentTypeDto>.Error(OperationStatus.InvalidParameter, error);
                    }
                }
                
                if (isDraft)
                {
                    assessmentTypeVersion.Name = assessmentTypeDto.Name;
                    assessmentTypeVersion.Description = assessmentTypeDto.Description;
                    // Only Note types keep an abbreviation; for every other type it is stored as
                    // null, whatever the DTO sends.
                    assessmentType.Abbreviation = assessmentTypeDto.Type == Silhouette.DataAccess.Domain.AssessmentType.Type.Note ? assessmentTypeDto.Abbreviation : null;
                    // The patient details type is forced to All rights and to being includable in
                    // progress notes, ignoring the DTO. For other types the DTO's rights value is
                    // cast to the domain enum by its numeric value.
                    assessmentType.ApplicationRightsProp = assessmentType.Id == PatientDetailsIds.DetailsAssessmentTypeId ?
                            DataAccess.Domain.AssessmentType.ApplicationRights.All : (DataAccess.Domain.AssessmentType.ApplicationRights) assessmentTypeDto.ApplicationRights;
                    assessmentType.CanIncludeInProgressNote = assessmentType.Id == PatientDetailsIds.DetailsAssessmentTypeId
                            || assessmentTypeDto.CanIncludeInProgressNote;
                    assessmentType.IsAllNotesIncluded = assessmentTypeDto.IsAllNotesIncluded;
                    assessmentType.Save(logChanges: true);
                }

                // The standard report template is stored as null, so a null ReportTemplateId in
                // storage means the standard template. Create applies the same rule.
                assessmentTypeVersion.ReportTemplateId = assessmentTypeDto.ReportTemplateId == ReportTemplateService.StandardReportTemplateId ?
                        null : assessmentTypeDto.ReportTemplateId;
                assessmentTypeVersion.ReportNameTemplate = assessmentTypeDto.ReportNameTemplate;
                
                assessmentTypeVersion.Save(logChanges: true);  
                
                // Runs after the save and inside the same transaction, so timeline summary rows
                // are pruned together with the edit they depend on.
                RemoveTimelineSummaryItems(assessmentTypeVersion);
                transaction.Commit();
            }
            
            // A draft edit evicts every cached definition for the type id, while a published edit
            // evicts only the cached entry for that one version row.
            if (isDraft)
            {
                assessmentTypeDataLoader.RemoveCachedDefinitions(assessmentTypeVersion.AssessmentTypeId);
            }
            else
            {
                assessmentTypeDataLoader.RemoveCachedDefinition(assessmentTypeVersion.Id);    
            }
            
            // The re-read maps through CreateAssessmentTypeDto, so the result includes attribute
            // sets, plus statistics for drafts.
            return Get(assessmentTypeVersion.AssessmentTypeVersionId);
        }

        /// <summary>
        /// Loads the version's attributes once and deletes each timeline summary whose
        /// attributeTypeFk matches none of them. If the version has no attributes, every one of its
        /// summaries is deleted. Each summary is checked against the whole attribute list.
        /// </summary>
        private void RemoveTimelineSummaryItems(AssessmentTypeVersion assessmentTypeVersion)
        {
            var attributeTypes = attributeRepository.GetAttributesByAssessmentTypeVersion(assessmentTypeVersion.Id);
            var timelineSummaries = timelineSummaryRepository.GetByAssessmentTypeVersion(assessmentTypeVersion.Id);
            foreach (var timelineSummaryItem in timelineSummaries)
            {
                if (!attributeTypes.Any(attributeType => attributeType.Id == timelineSummaryItem.Row.attributeTypeFk))
                {
                    timelineSummaryItem.Delete();
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first deletes links whose set is absent from the DTO, refusing
        /// when the set says it cannot be removed. The second adds links for new sets and rewrites
        /// each link's orderIndex to its position in the DTO array. It stops at the first failure
        /// and returns (false, message) with earlier changes from this call already issued; on
        /// success it returns (true, null).
        /// </summary>
        private (bool success, string error) UpdateAttributeSets(AssessmentTypeDto assessmentTypeDto, AssessmentTypeVersion assessmentTypeVersion)
        {
            var existingAttributeSets = assessmentRepository.GetAttributeSetAssessmentTypesByAssessmentTypeVersion(assessmentTypeVersion.Id);
            foreach (var attributeSetAssessmentType in existingAttributeSets)
            {
                if (!assessmentTypeDto.AttributeSets.Any(set => set.Id == attributeSetAssessmentType.Row.attributeSetFk))
                {
                    // remove this set - we must first check that the set can be removed
                    var attributeSet = attributeRepository.GetAttributeSet(attributeSetAssessmentType.Row.attributeSetFk);
                    // A link whose set no longer loads is deleted without the removability check;
                    // only a set that exists and refuses removal blocks the update.
                    if (attributeSet != null && !attributeSet.CanRemoveSet())
                    {
                        return (false, "Attempted removal of non-removable set.");
                    }
                    attributeSetAssessmentType.Delete();
                }
            }

            for (var i = 0;i<assessmentTypeDto.AttributeSets.Length;i++)
            {
                var attributeSetDto = assessmentTypeDto.AttributeSets[i];
                // existingAttributeSets was read before the first pass, but the links deleted
                // there belong to sets absent from the DTO, so they never match here.
                // SingleOrDefault throws if two existing links point at the same set.
                var attributeSetAssessmentTypeVersion = existingAttributeSets.SingleOrDefault(set => set.Row.attributeSetFk == attributeSetDto.Id);
                if (attributeSetAssessmentTypeVersion == null)
                {
                    // The null-forgiving operator only quiets the compiler; a DTO entry without an
                    // Id throws InvalidOperationException at .Value.
                    var attributeSet = attributeRepository.GetAttributeSet(attributeSetDto.Id!.Value);
                    if (attributeSet == null)
                    {
                        return (false, $"Chart Category '{attributeSetDto.Id.Value}' not found");
                    }

                    // Only draft sets can be newly linked. The attempt is logged with the set id
                    // and the version id before the error is returned.
                    if (!attributeSet.VersionType.IsDraft())
                    {
                        Log.WarnFormat("Tried to add non draft Chart Category {0} to AssessmentType {1}",
                                       attributeSet.Id, assessmentTypeVersion.AssessmentTypeVersionId);
                        return (false, "Cannot add a non draft Chart Category.");
                    }

                    // The set decides whether it fits this type id and kind; a refusal here stops
                    // the loop before any link is created for this entry.
                    if (!attributeSet.CanBeAssignedToAssessmentType(assessmentTypeVersion.AssessmentTypeId,
                                                                         assessmentTypeVersion.AssessmentTypeType))
                    {
                        return (false, "Cannot add Chart Category of incompatible type.");
                    }

                    // For Note types, the set records the owning note type only when it has none
                    // yet, so the first note type to link a set keeps it, and later links leave
                    // the value unchanged.
                    if (assessmentTypeVersion.AssessmentTypeType == AssessmentType.Type.Note)
                    {
                        if (!attributeSet.PatientNoteAssessmentTypeId.HasValue)
                        {
                            attributeSet.PatientNoteAssessmentTypeId = assessmentTypeVersion.AssessmentTypeId;
                            attributeSet.Save(logChanges: true);
                        }
                    }

                    // The new link is created with orderIndex i, so the position check below finds
                    // it already equal and skips a second save.
                    attributeSetAssessmentTypeVersion = AttributeSetAssessmentTypeVersion.CreateNew(assessmentTypeVersion.Id, attributeSetDto.Id!.Value, i);
                    attributeSetAssessmentTypeVersion.Save(logChanges: true);
                }

                // Existing links are saved only when their position moved. For example, existing A
                // at 0 and B at 1 with DTO order [B, A] gives B orderIndex 0 and A orderIndex 1,
                // and both are saved.
                if (i != attributeSetAssessmentTypeVersion.Row.orderIndex)
                {
                    attributeSetAssessmentTypeVersion.Row.orderIndex = i;
                    attributeSetAssessmentTypeVersion.Save(logChanges: true);
                }
            }

            return (true, null);
        }

        /// <summary>
        /// Validates first, then computes the next order index outside the transaction. Inside it,
        /// the method creates the type and one draft version, and for Wound types also links the
        /// draft wound state set. It returns through Get, so the caller receives the stored draft
        /// with attribute sets and statistics.
        /// </summary>
        public IOperationResult<AssessmentTypeDto> Create(AssessmentTypeDto assessmentTypeDto)
        {
            var errors = assessmentTypeValidator.Validate(assessmentTypeDto);
            if (errors.Any())
            {
                return OperationResult<AssessmentTypeDto>.Error(OperationStatus.InvalidParameter, errors.ToArray());    
            }

            var reportTemplateErrors = ValidateReportNameTemplate(assessmentTypeDto);
            if (reportTemplateErrors.Any())
            {
                return OperationResult<AssessmentTypeDto>.Error(OperationStatus.InvalidParameter, reportTemplateErrors.ToArray());
            }
            
            // Computed from the current drafts before the transaction opens, so two concurrent
            // creates of the same kind can receive the same index.
            var nextOrderIndex = GetNextOrderIndex(assessmentTypeDto.Type);
            AssessmentTypeVersion assessmentTypeVersion;
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                var assessmentType = AssessmentType.CreateNew();
                // Same abbreviation rule as Update: only Note types keep one. Unlike Update, the
                // patient details overrides are not applied here.
                assessmentType.Abbreviation = assessmentTypeDto.Type == Silhouette.DataAccess.Domain.AssessmentType.Type.Note ? assessmentTypeDto.Abbreviation : null;
                assessmentType.AssessmentTypeType = assessmentTypeDto.Type;
                assessmentType.ApplicationRightsProp = (DataAccess.Domain.AssessmentType.ApplicationRights)assessmentTypeDto.ApplicationRights;
                assessmentType.OrderIndex = nextOrderIndex;
                assessmentType.CanIncludeInProgressNote = assessmentTypeDto.CanIncludeInProgressNote;
                assessmentType.IsAllNotesIncluded = assessmentTypeDto.IsAllNotesIncluded;
                assessmentType.Save(logChanges: true);

               
                // The new draft always starts with definition version -1, and the version id that
                // Get re-reads below is taken from this row.
                assessmentTypeVersion = AssessmentTypeVersion.CreateNew(
                    assessmentType.Id,
                    version: -1,
                    AssessmentTypeVersionType.Draft,
                    assessmentTypeDto.Name,
                    assessmentTypeDto.Description);
                assessmentTypeVersion.ReportNameTemplate = assessmentTypeDto.ReportNameTemplate;
                assessmentTypeVersion.ReportTemplateId = assessmentTypeDto.ReportTemplateId == ReportTemplateService.StandardReportTemplateId ?
                        null : assessmentTypeDto.ReportTemplateId;
                assessmentTypeVersion.Save(logChanges: true);

                // Every new Wound type gets the draft wound state attribute set linked at
                // orderIndex 1. Single throws when there is not exactly one draft set with that
                // key, and the exception leaves the using block without Commit.
                if (assessmentType.AssessmentTypeType == AssessmentType.Type.Wound)
                {
                    var mainWoundStateSetAttribute = attributeRepository
                        .GetAttributeSetsByAttributeSetKey(WoundStateConstants.WoundStateAttributeSetKey)
                        .Single(set => set.IsDraft());
                    
                    var attributeSetAssessmentTypeVersion = AttributeSetAssessmentTypeVersion.CreateNew(
                        assessmentTypeVersion.Id,
                        mainWoundStateSetAttribute.Id,
                        1);
                    attributeSetAssessmentTypeVersion.Save(logChanges: true);
                }

                transaction.Commit();
            }
            
            return Get(assessmentTypeVersion.AssessmentTypeVersionId);
        }

        /// <summary>
        /// Assessment and Wound types share one order sequence, and every other type has its own.
        /// The result is the highest OrderIndex among matching drafts plus one, or 1 when there are
        /// none. For example, with draft Assessment 2, Wound 5 and Note 3, a new Wound or
        /// Assessment gets 6 and a new Note gets 4.
        /// </summary>
        public int GetNextOrderIndex(AssessmentType.Type type)
        {
            bool MatchFunction(AssessmentTypeVersion atv)
            {
                if (type == AssessmentType.Type.Assessment || type == AssessmentType.Type.Wound)
                {
                    return atv.AssessmentTypeType == AssessmentType.Type.Assessment || atv.AssessmentTypeType == AssessmentType.Type.Wound;
                }
                return atv.AssessmentTypeType == type;
            }
            
            var drafts = assessmentRepository.GetDraftAssessmentTypeVersions().Where(MatchFunction);
            var maxOrderIndex = drafts.Select(atv => atv.OrderIndex).DefaultIfEmpty(0).Max();
            return maxOrderIndex + 1;
        }

        /// <summary>
        /// Deletes only types that were never published. The type must have exactly one draft and
        /// no other version. Rows are hard-deleted dependents first: role links, the draft's
        /// attribute set links, the draft version, the type's actions, and finally the type itself,
        /// all in one transaction.
        /// </summary>
        public IOperationResult Delete(Guid id)
        {
            var oldAssessmentType = assessmentRepository.GetAssessmentType(id, false);
            if (oldAssessmentType == null)
            {
                return OperationResult.Error(OperationStatus.NotFound);    
            }

            var assessmentTypeVersions = assessmentRepository.GetAssessmentTypeVersions(oldAssessmentType.Id);
            // Single throws when the type has no draft or more than one; that exception is not
            // caught here and reaches the caller.
            var draftAssessmentTypeVersion = assessmentTypeVersions.Single(at => at.VersionType == AssessmentTypeVersionType.Draft);
            // Any version besides the draft, whatever its type, counts as previously published and
            // blocks the delete.
            var nonDraftVersionsExist = assessmentTypeVersions.Any(at => at.Id != draftAssessmentTypeVersion.Id);
                
            if (nonDraftVersionsExist)
            {
                return OperationResult.Error(OperationStatus.InvalidParameter, new OperationError("id", "Unable to delete the assessment type because it has been published previously."));
            }
            
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // The null and Any checks let a repository that returns null or no rows skip the
                // loop.
                var roleAssessmentTypes = roleRepository.GetRoleAssessmentTypesByAssessmentType(id);
                if (roleAssessmentTypes != null && roleAssessmentTypes.Any())
                {
                    foreach (var roleAssessmentType in roleAssessmentTypes)
                    {
                        roleAssessmentType.Delete(hardDelete: true);
                    }
                }

                var attributeSetAssessmentTypeVersions = assessmentRepository.GetAttributeSetAssessmentTypesByAssessmentTypeVersion(
                    draftAssessmentTypeVersion.Id);
                if (attributeSetAssessmentTypeVersions != null && attributeSetAssessmentTypeVersions.Any())
                {
                    foreach (var attributeSetAssessmentTypeVersion in attributeSetAssessmentTypeVersions)
                    {
                        attributeSetAssessmentTypeVersion.Delete(hardDelete: true);
                    }
                }
                
                draftAssessmentTypeVersion.Delete(hardDelete: true);
                assessmentActionService.DeleteByAssessmentType(oldAssessmentType.Id, true);
                oldAssessmentType.Delete(hardDelete: true);
                transaction.Commit();
            }

            return OperationResult.Ok();
        }
        
        /// <summary>
        /// Protected ids are refused first. The publish service result is then mapped: Success
        /// sends the retired notification and returns Ok, NotFound and NoActiveDefinition become
        /// errors. Any exception, including the one thrown for an unrecognized result or a failing
        /// notification, is logged and returned as Unknown, so callers never see it.
        /// </summary>
        public IOperationResult Retire(Guid assessmentTypeId)
        {
            try
            {
                if (AssessmentTypeIdsThatCannotBeRetired.Contains(assessmentTypeId))
                {
                    return OperationResult.Error(OperationStatus.InvalidParameter, "Assessment type cannot be retired.");
                }

                var result = publishService.Retire(assessmentTypeId);
                switch (result)
                {
                    // success
                    case AssessmentTypeRetiredResult.Success:
                        SendRetiredNotification(assessmentTypeId);
                        return OperationResult.Ok();
                        
                    // assessment type not found
                    case AssessmentTypeRetiredResult.NotFound:
                        return OperationResult.Error(OperationStatus.NotFound);
                        
                    // no active assessment definition to retire                    
                    case AssessmentTypeRetiredResult.NoActiveDefinition:
                        return OperationResult.Error(OperationStatus.InvalidParameter, "There is no active version to retire.");
                        
                    default:
                        // Thrown into this method's own catch block, so an unexpected result
                        // reaches the caller as Unknown and is logged with the type id.
                        throw new ApplicationException($"Unexpected response when retiring assessment definition: '{result}'");
                }
            }
            catch (Exception exc)
            {
                Log.Error($"Error retiring assessment type {assessmentTypeId}", exc);
                return OperationResult.Error(OperationStatus.Unknown);
            }
        }

        /// <summary>
        /// Replaces the order of a whole group. The DTO must name a defined type, give a non-null
        /// list without duplicates, list every type in the chosen group, and contain only ids from
        /// that group. Positions are then assigned 0..n-1 in list order. For example, group X 0, Y
        /// 1, Z 2 with list [Z, X, Y] sets Z 0, X 1 and Y 2, while list [Z, X] fails because Y is
        /// missing.
        /// </summary>
        public IOperationResult UpdateOrder(AssessmentTypeUpdateOrderDto updateUpdateOrderDto)
        {
            // Enum.IsDefined rejects integer values that have no named member, so a raw
            // out-of-range value cannot select a group.
            if (!Enum.IsDefined(typeof(AssessmentTypeUpdateOrderType), updateUpdateOrderDto.Type))
            {
                return OperationResult.Error(OperationStatus.InvalidParameter, "Invalid type specified.");    
            }
            
            if (updateUpdateOrderDto.AssessmentTypeIds == null)
            {
                return OperationResult.Error(OperationStatus.InvalidParameter, "Must specify assessment types.");
            }
            
            var set = new HashSet<Guid>(updateUpdateOrderDto.AssessmentTypeIds);
            // The set is smaller than the array exactly when some id appears more than once; for
            // example, [A, B, A] gives a count of 2 against a length of 3.
            if (set.Count != updateUpdateOrderDto.AssessmentTypeIds.Length)
            {
                return OperationResult.Error(OperationStatus.InvalidParameter, "Duplicate assessment type id provided.");  
            }

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // Assessment selects the Assessment and Wound types together, the same grouping
                // GetNextOrderIndex uses. Any other defined value selects Note types.
                var assessmentTypes = updateUpdateOrderDto.Type == AssessmentTypeUpdateOrderType.Assessment
                    ? GetAssessmentAssessmentTypes()
                    : GetPatientNoteAssessmentTypes();
                
                foreach (var assessmentTypeId in assessmentTypes.Select(at => at.Id))
                {
                    // The completeness check runs before any save, so a missing id aborts with
                    // nothing changed.
                    if (updateUpdateOrderDto.AssessmentTypeIds.All(id => id != assessmentTypeId))
                    {
                        return OperationResult.Error(OperationStatus.InvalidParameter,$"Missing assessment type id '{assessmentTypeId}' from provided list.");    
                    }
                }

                var orderIndex = 0;
                foreach (var assessmentTypeId in updateUpdateOrderDto.AssessmentTypeIds)
                {
                    var assessmentType = assessmentTypes.SingleOrDefault(at => at.Id == assessmentTypeId);
                    if (assessmentType == null)
                    {
                        // An id outside the group is found only in this loop, so earlier ids in
                        // the list may already have been saved. The return still skips Commit.
                        return OperationResult.Error(OperationStatus.InvalidParameter, "Invalid assessment type id.");
                    }

                    // This sequence starts at 0, whereas GetNextOrderIndex starts new types at 1.
                    // Unchanged rows are not saved, so a repeat of the current order writes
                    // nothing.
                    if (assessmentType.OrderIndex != orderIndex)
                    {
                        assessmentType.OrderIndex = orderIndex;
                        assessmentType.Save(logChanges: true);
                    }

                    orderIndex++;
                }

                transaction.Commit();
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Note types only, sorted by OrderIndex, read at type level rather than version level.
        /// </summary>
        private IReadOnlyList<AssessmentType> GetPatientNoteAssessmentTypes()
        {
            var assessmentTypes = assessmentRepository
                .GetAssessmentTypes()
                .Where(at => at.AssessmentTypeType == AssessmentType.Type.Note)
                .OrderBy(at => at.OrderIndex)
                .ToList();

            return assessmentTypes;
        }
        
        /// <summary>
        /// Assessment and Wound types together, matching the shared order sequence in
        /// GetNextOrderIndex.
        /// </summary>
        private IReadOnlyList<AssessmentType> GetAssessmentAssessmentTypes()
        {
            var assessmentTypes = assessmentRepository
                .GetAssessmentTypes()
                .Where(at => at.AssessmentTypeType == AssessmentType.Type.Assessment || at.AssessmentTypeType == AssessmentType.Type.Wound)
                .OrderBy(at => at.OrderIndex)
                .ToList();

            return assessmentTypes;
        }

        private void SendRetiredNotification(Guid assessmentTypeId)
        {
            clientNotification.AssessmentDefinitionRetired(assessmentTypeId);
        }
        
        /// <summary>
        /// Publishing is done by the publish service. Published re-reads the now active version and
        /// notifies clients. NoChange is an Ok result carrying a NoChange status rather than an
        /// error. An unrecognized result throws into the catch block, which, like any other
        /// failure, logs it and returns Unknown.
        /// </summary>
        public IOperationResult<PublishResultDto> Publish(Guid assessmentTypeId)
        {
            try
            {
                var result = publishService.Publish(assessmentTypeId);
                switch (result)
                {
                    case AssessmentTypeVersionPublishResult.Published:
                        // Read after publishing, so the notification describes the version that
                        // has just become active.
                        var assessmentTypeVersion = assessmentRepository.GetActiveAssessmentTypeVersion(assessmentTypeId);
                        SendPublishNotification(assessmentTypeVersion);
                        return OperationResult<PublishResultDto>.Ok(new PublishResultDto {Status = PublishResultStatus.Success});
                        
                    case AssessmentTypeVersionPublishResult.NotFound:
                        return OperationResult<PublishResultDto>.Error(OperationStatus.NotFound);
                        
                    case AssessmentTypeVersionPublishResult.NoChange:
                        return OperationResult<PublishResultDto>.Ok(new PublishResultDto {Status = PublishResultStatus.NoChange});
                        
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception exc)
            {
                Log.Error($"Error publishing assessment type {assessmentTypeId}", exc);
                return OperationResult<PublishResultDto>.Error(OperationStatus.Unknown);
            }
        }
        
        private void SendPublishNotification(AssessmentTypeVersion assessmentTypeVersion)
        {
            // The notification DTO is mapped with None, so it carries neither attribute sets nor
            // statistics.
            var assessmentTypeDto = assessmentTypeMapper.Map(assessmentTypeVersion, AssessmentTypeMapperOptions.None);
            clientNotification.AssessmentDefinitionPublished(assessmentTypeDto);
        }

        /// <summary>
        /// A blank or whitespace template counts as no template and passes. Otherwise the condition
        /// service checks a sample built from the DTO. On failure, its own errors are returned when
        /// present; if not, a single error is raised on the ReportNameTemplate field with the
        /// service's message or a default text.
        /// </summary>
        private List<OperationError> ValidateReportNameTemplate(AssessmentTypeDto dto)
        {
            var operationErrors = new List<OperationError>();
            
            if (string.IsNullOrWhiteSpace(dto.ReportNameTemplate))
            {
                return operationErrors;
            }
            
            // GetValueOrDefault lets Create, whose DTO has no Id yet, still check its template.
            var sampleDto = new AssessmentTypeReportNameTemplateDto
            {
                AssessmentTypeId = dto.Id.GetValueOrDefault(),
                ReportNameTemplate = dto.ReportNameTemplate,
                DefinitionVersion = dto.DefinitionVersion
            };
            
            var result = conditionService.ValidateReportNameTemplate(sampleDto);
            if (result.Success)
            {
                return operationErrors;
            }

            // Null and empty error lists are treated alike and fall through to the single-message
            // branch, so a failed check always yields at least one error.
            if (result.Errors?.Any() == true)
            {
                operationErrors.AddRange(result.Errors);
            }
            else
            {
                var message = string.IsNullOrWhiteSpace(result.Message) ? "The file name template is invalid."
                                                                        : result.Message;
                operationErrors.Add(new OperationError(nameof(AssessmentTypeDto.ReportNameTemplate), message));
            }
            
            return operationErrors;
        }
    }
}
