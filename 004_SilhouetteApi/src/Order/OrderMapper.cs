/*
 * Builds API order DTOs from stored orders and from search result rows. ToDto gathers the order's
 * encounter, its linked-assessment count, its assessment type data and its note attributes from
 * the repositories, so each call makes several lookups. SearchResultToDto resolves the note
 * attribute types once from the first row, reuses them for every row, and turns each stored note
 * value into a NoteDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Note;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Order;

using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;
public class OrderMapper: IOrderMapper
{
    private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
    private readonly IAttributeRepository attributeRepository;
    private readonly IOrderRepository orderRepository;
    private readonly IEncounterRepository encounterRepository;
    private readonly IEncounterMapper encounterMapper;

    public OrderMapper(IAssessmentTypeDataLoader assessmentTypeDataLoader, IAttributeRepository attributeRepository,
        IOrderRepository orderRepository, IEncounterRepository encounterRepository, IEncounterMapper encounterMapper)
    {
        this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
        this.orderRepository = orderRepository ?? throw new ArgumentNullException(nameof(orderRepository));
        this.encounterRepository = encounterRepository ?? throw new ArgumentNullException(nameof(encounterRepository));
        this.encounterMapper = encounterMapper ?? throw new ArgumentNullException(nameof(encounterMapper));
    }

    public OrderDto ToDto(DataAccess.Domain.Order order, Encounter encounter = null)
    {
        // Callers that already hold the encounter can pass it in to skip this lookup; otherwise an
        // unknown EncounterId raises ApplicationException.
        if (encounter == null)
        {
            encounter = encounterRepository.Get(order.EncounterId)
                        ?? throw new ApplicationException($"Unable to find the encounter '{order.EncounterId}'");
        }
        
        // Only the count is used here: HasAssessmentsLinked is true when it is 1 or more.
        int linkedAssessmentCount = orderRepository.CountLinkedAssessments(order.Id);
        // The note attribute types and DefinitionVersion both come from the assessment type
        // version the order references.
        AssessmentTypeData orderAssessmentTypeData = assessmentTypeDataLoader.Get(order.AssessmentTypeVersionId);
        List<OrderAttribute> orderNotes = orderRepository.GetAttributes(order.Id, false);
        IEnumerable<NoteDto> notes = orderNotes.Select(note =>
            {
                // A note whose attribute type is not part of that version maps to null and is
                // removed by the Where below, so it never reaches the client.
                if (!orderAssessmentTypeData.TryGetAttributeType(note.attributeTypeFk, out AttributeType at))
                {
                    return null;
                }
                return NoteService.Map(note, at.Row, AssessmentType.Type.OrderNotes);

            })
            .Where(noteDto => noteDto != null);
        var encounterDto = encounterMapper.ToDto(encounter);
        // PatientId comes from the encounter, not from the order; the lazy note query above runs
        // only once, when ToArray evaluates it here.
        var orderDto = new OrderDto
        {
            Id = order.Id,
            DefinitionVersion = orderAssessmentTypeData.AssessmentTypeVersion.DefinitionVersion,
            OrderId = order.OrderId,
            EncounterId = order.EncounterId,
            Encounter = encounterDto,
            PatientId = encounter.PatientId,
            Description = order.Description,
            ScheduledDateUtc = order.ScheduledDateUtc,
            Status = order.Status,
            ExpectedAssessmentTypeId = order.ExpectedAssessmentTypeId,
            MaxAssessments = order.MaxAssessments,
            HasAssessmentsLinked = linkedAssessmentCount > 0,
            Notes = notes.ToArray()
        };

        return orderDto;
    }

    /// <summary>
    /// Expects every row to carry notes for the same attribute types as the first row, because
    /// types are looked up from row 0 only; a later note with any other type makes the dictionary
    /// indexer throw KeyNotFoundException.
    /// </summary>
    public IReadOnlyList<OrderSearchResultDto> SearchResultToDto(IReadOnlyList<DataAccess.DataTypes.OrderSearchResultRow> rows)
    {
        var results = new List<OrderSearchResultDto>(rows.Count);
        // Empty input returns an empty list and never touches the repository.
        if (rows.Count == 0)
        {
            return results;
        }
        // Dictionary.Add throws ArgumentException if the first row repeats an attribute type id,
        // and an unknown type id stops the whole mapping with ArgumentNullException.
        var attributeTypes = new Dictionary<Guid, AttributeType>(rows[0].Notes.Count);
        foreach (var note in rows[0].Notes)
        {
            var attributeType = attributeRepository.GetAttributeType(note.AttributeTypeId, false);
            if (attributeType == null)
            {
                throw new ArgumentNullException(nameof(note.AttributeTypeId));
            }
            attributeTypes.Add(note.AttributeTypeId, attributeType);
        }

        foreach (var row in rows)
        {
            var dto = new OrderSearchResultDto
            {
                OrderId = row.OrderId,
                EncounterId = row.EncounterId,
                PatientId = row.PatientId
            };
            foreach (var note in row.Notes)
            {
                AttributeType attributeType = attributeTypes[note.AttributeTypeId];
                // A search row holds no note id and Guid.Empty is passed in its place, so Image
                // Capture values, which need one, are refused for the whole batch.
                if (attributeType.DataType == DataAccess.DataTypes.AttributeTypeDataType.ImageCapture)
                {
                    throw new NotSupportedException("Note fields of type Image Capture need a note ID");
                }
                var noteDto = new NoteDto
                {
                    AttributeTypeId = attributeType.Id,
                    Value = NoteValue.CreateFromDatabase(attributeType.DataType, Guid.Empty, note.DbValue, AssessmentType.Type.OrderNotes)
                };
                dto.Notes.Add(noteDto);
            }
            results.Add(dto);
        }

        return results;
    }
}
