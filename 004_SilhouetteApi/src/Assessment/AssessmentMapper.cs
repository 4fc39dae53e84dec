/*
 * Turns assessment Series entities into AssessmentDto objects that carry their notes, linked
 * orders and signature. ToDtos handles a batch inside one read-committed transaction. It first
 * gives the bulk-load repository the assessment ids, then reads every related record at once,
 * keyed by assessment id. ToDto handles a single assessment with separate repository and wound
 * state service calls. Both paths resolve each attribute against the assessment type data for that
 * assessment's version; an attribute whose type is absent from the version is logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.Note;
using Silhouette.Api.Wound;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Util;

namespace Silhouette.Api.Assessment;

using Order = Silhouette.DataAccess.Domain.Order;
public class AssessmentMapper : IAssessmentMapper
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(AssessmentMapper));

    private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
    private readonly IAssessmentRepository assessmentRepository;
    private readonly IOrderRepository orderRepository;
    private readonly IAssessmentBulkLoadRepository assessmentBulkLoadRepository;
    private readonly IWoundStateService woundStateService;

    public AssessmentMapper(
        IAssessmentTypeDataLoader assessmentTypeDataLoader,
        IAssessmentRepository assessmentRepository,
        IWoundStateService woundStateService,
        IOrderRepository orderRepository,
        IAssessmentBulkLoadRepository assessmentBulkLoadRepository)
    {
        this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
        this.woundStateService = woundStateService ?? throw new ArgumentNullException(nameof(woundStateService));
        this.orderRepository = orderRepository ?? throw new System.ArgumentNullException(nameof(orderRepository));

        // Unlike the other dependencies, a null bulk-load repository is accepted and left
        // unassigned; only ToDtos uses it, and only for non-empty input.
        if (assessmentBulkLoadRepository != null)
        {
            this.assessmentBulkLoadRepository = assessmentBulkLoadRepository;
        }
    }

    /// <summary>
    /// The bulk getters take no ids, so they depend on CreateAssessmentIdTable being called first
    /// with the batch's ids. The results are then matched per assessment by id, so the batch costs
    /// a fixed number of queries whatever its size.
    /// </summary>
    public List<AssessmentDto> ToDtos(IReadOnlyList<Series> assessments)
    {
        if (assessments == null)
        {
            throw new ArgumentNullException(nameof(assessments));
        }

        // Empty input returns before a transaction is opened or the bulk-load repository is
        // touched.
        if (!assessments.Any())
        {
            return new List<AssessmentDto>();
        }

        // The id table and all reads share this transaction, so every lookup sees the same
        // committed data for the batch.
        using (new DatabaseTransaction(IsolationLevel.ReadCommitted))
        {
            assessmentBulkLoadRepository.CreateAssessmentIdTable(assessments.Select(a => a.Id));

            Dictionary<Guid, AssessmentSignature> dictionarySignatures =
                assessmentBulkLoadRepository.GetAssessmentSignatures();

            ILookup<Guid, Order> lookupOrders = assessmentBulkLoadRepository.GetOrders();

            ILookup<Guid, WoundAttribute> lookupAttributes =
                assessmentBulkLoadRepository.GetWoundAttributes();

            Dictionary<Guid, WoundState> dictionaryWoundStates =
                assessmentBulkLoadRepository.GetWoundStates();

            ILookup<Guid, WoundStateAttribute> lookupWoundStateAttributes =
                assessmentBulkLoadRepository.GetWoundStateAttributes();

            List<AssessmentDto> dtos = new List<AssessmentDto>(assessments.Count);

            foreach (Series assessment in assessments)
            {
                AssessmentTypeData assessmentTypeData = this.assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId);

                // An ILookup indexer yields an empty sequence for an unknown key, so an assessment
                // with no attributes gets an empty note list rather than an exception.
                var notes = lookupAttributes[assessment.Id].Select(woundAttribute => TryMapAttribute(assessmentTypeData, woundAttribute))
                                                           .Where(Defines.NotNull)
                                                           .ToList();

                // Wound state attributes and the wound state note are only added for assessments
                // linked to a wound, and they follow the plain attribute notes.
                if (assessment.HasWound)
                {
                    IEnumerable<NoteDto> woundStateNotes = lookupWoundStateAttributes[assessment.Id]
                                                                .Select(wsAttribute => TryMapWoundStateAttribute(assessmentTypeData, wsAttribute))
                                                                .Where(Defines.NotNull);
                    notes.AddRange(woundStateNotes);

                    // The wound state becomes one extra note: its value is the text of the lookup
                    // row chosen by the state's AttributeLookupId, typed by the version's wound
                    // state attribute type.
                    if (dictionaryWoundStates.TryGetValue(assessment.Id, out WoundState woundState))
                    {
                        AttributeType attributeType = assessmentTypeData.GetWoundStateAttributeType();

                        AttributeLookup attributeLookup =
                            assessmentTypeData.GetWoundStateAttributeLookup(woundState.AttributeLookupId);

                        NoteDto dto = new NoteDto
                        {
                            AttributeTypeId = attributeType.Id,
                            Value = NoteValue.CreateFromDatabase(attributeType.DataType, attributeType.Id, attributeLookup.Row.text, assessmentTypeData.AssessmentTypeVersion.AssessmentTypeType)
                        };
                        notes.Add(dto);
                    }
                }

                // Despite its name, noteDto is the assessment DTO, filled with the base fields
                // before signature, orders and notes are attached.
                AssessmentDto noteDto = Map(assessment, assessmentTypeData.AssessmentTypeVersion);

                // With no signature row, Signature stays null; a soft-deleted signature also maps
                // to null through ToDto.
                if (dictionarySignatures.TryGetValue(assessment.Id, out AssessmentSignature signature))
                {
                    noteDto.Signature = this.ToDto(signature);
                }

                // Linked orders are listed newest scheduled date first; an assessment with no
                // orders gets an empty array.
                noteDto.LinkedOrders = lookupOrders[assessment.Id].OrderByDescending(o => o.ScheduledDateUtc).Select(MapOrderDto)
                                                                  .ToArray();

                noteDto.Notes = notes.ToArray();
                dtos.Add(noteDto);
            }

            return dtos;
        }
    }

    /// <summary>
    /// Single-item counterpart of ToDtos. Here the wound state notes come first and the attribute
    /// notes are appended after them, and linked orders keep the repository's order instead of
    /// being sorted by scheduled date.
    /// </summary>
    public AssessmentDto ToDto(Series assessment)
    {
        if (assessment == null)
        {
            throw new ArgumentNullException(nameof(assessment));
        }

        AssessmentTypeData assessmentTypeData = this.assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId);

        List<NoteDto> notes = new List<NoteDto>();

        if (assessment.HasWound)
        {
            // The service's list replaces the empty one, and the attribute notes below are
            // appended to it.
            notes = this.woundStateService.GetWoundStateNoteFields(assessment.Id, assessment.WoundFk);
        }

        var dtos = this.assessmentRepository.GetWoundAttributesBySeriesId(assessment.Id)
                       .Select(note => this.TryMapAttribute(assessmentTypeData, note))
                       .Where(noteDto => noteDto != null);

        notes.AddRange(dtos);

        AssessmentDto noteDto = Map(assessment, assessmentTypeData.AssessmentTypeVersion);

        noteDto.Notes = notes.ToArray();
        noteDto.LinkedOrders = this.orderRepository.GetByAssessment(assessment.Id).Select(MapOrderDto).ToArray();

        // Signature ends up null when the repository returns none or when the signature is marked
        // deleted.
        noteDto.Signature = this.ToDto(this.assessmentRepository.GetAssessmentSignature(assessment.Id));

        return noteDto;
    }

    /// <summary>
    /// Returns null for a missing or soft-deleted signature, so callers can assign the result
    /// directly without checking first.
    /// </summary>
    public AssessmentSignatureDto ToDto(AssessmentSignature assessmentSignature)
    {
        if (assessmentSignature == null || assessmentSignature.IsDeleted)
        {
            return null;
        }

        return Map(assessmentSignature);
    }

    /// <summary>
    /// Looks up the attribute's type by attributeTypeFk within this assessment type version. If the
    /// type is not there, it logs a warning and returns null, and both callers filter those nulls
    /// out.
    /// </summary>
    private NoteDto TryMapAttribute(AssessmentTypeData assessmentTypeData, WoundAttribute note)
    {
        if (assessmentTypeData.TryGetAttributeType(note.attributeTypeFk, out AttributeType attributeType))
        {
            return NoteService.Map(note, attributeType.Row, assessmentTypeData.AssessmentTypeVersion.AssessmentTypeType);
        }

        Log.WarnFormat(
            "WoundAttribute '{0}' cannot find attributeTypeFk '{1}' in AssessmentTypeVersion '{2}'",
            note.id, note.attributeTypeFk, assessmentTypeData.AssessmentTypeVersion.Id);

        return null;
    }

    /// <summary>
    /// Same resolution as TryMapAttribute, applied to wound state attributes, with its own warning
    /// text so the log shows which kind of record was missing.
    /// </summary>
    private NoteDto TryMapWoundStateAttribute(AssessmentTypeData assessmentTypeData, WoundStateAttribute note)
    {
        if (assessmentTypeData.TryGetAttributeType(note.attributeTypeFk, out AttributeType attributeType))
        {
            return NoteService.Map(note, attributeType.Row, assessmentTypeData.AssessmentTypeVersion.AssessmentTypeType);
        }

        Log.WarnFormat(
            "WoundStateAttribute '{0}' cannot find attributeTypeFk '{1}' in AssessmentTypeVersion '{2}'",
            note.id, note.attributeTypeFk, assessmentTypeData.AssessmentTypeVersion.Id);

        return null;
    }

    /// <summary>
    /// Copies only the base fields. WoundId is null whenever HasWound is false, even if WoundFk
    /// holds a value, and TimeZoneId is taken from the zone of the assessment's date.
    /// </summary>
    public static AssessmentDto Map(Series assessment, AssessmentTypeVersion assessmentType)
    {
        AssessmentDto dto = new AssessmentDto
        {
            Id = assessment.Id,
            Date = assessment.Date.ToApiOffsetDateTime(),
            WoundId = assessment.HasWound ? assessment.WoundFk : default(Guid?),
            TimeZoneId = assessment.Date.Zone.Id,
            PatientId = assessment.PatientId,
            AssessmentTypeId = assessmentType.AssessmentTypeId,
            DefinitionVersion = assessmentType.DefinitionVersion,
            AssessmentTypeName = assessmentType.Name,
            LastSavedAnatomyId = assessment.LastSavedAnatomyId,
            CreatedInUnitId = assessment.CreatedInUnitId
        };
        return dto;
    }

    /// <summary>
    /// Maps without checking IsDeleted, and copies that flag through; SignedDate is converted to an
    /// offset date-time in UTC.
    /// </summary>
    public static AssessmentSignatureDto Map(AssessmentSignature signature)
    {
        var dto = new AssessmentSignatureDto
        {
            Id = signature.Id,
            AssessmentId = signature.AssessmentId,
            UserId = signature.UserId,
            NameAndCredentials = signature.NameAndCredentials,
            SignedDate = signature.SignedDate.ToOffsetDateTimeInUtc(),
            IsDeleted = signature.IsDeleted
        };

        return dto;
    }

    /// <summary>
    /// Only the two identifiers are carried; other order fields stay out of the assessment
    /// response.
    /// </summary>
    private static AssessmentLinkedOrderDto MapOrderDto(Order order)
    {
        return new AssessmentLinkedOrderDto
        {
            Id = order.Id,
            OrderId = order.OrderId
        };
    }
}
