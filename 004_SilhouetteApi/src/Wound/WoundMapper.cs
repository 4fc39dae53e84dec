/*
 * Turns wound domain objects into API DTOs, loading whatever each mapping still needs from the
 * repositories and the assessment type definitions. Mapping a wound fetches its current wound
 * state and maps that too. The state's definition decides whether the wound counts as active and
 * which note goes first. A wound state becomes a list of notes: a note for the state itself,
 * followed by one note for each stored attribute. An export mapping keeps only the wound's
 * identity, anatomy, aux text and patient.
 */
namespace Silhouette.Api.Wound
{
    using Wound = Silhouette.DataAccess.Domain.Wound;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NodaTime;
    using Silhouette.Api.Note;
    using Silhouette.Api.Wound.Dto;
    using Silhouette.DataAccess;
    using Silhouette.DataAccess.AttributeData;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Repositories;

    public class WoundMapper : IWoundMapper
    {
        private readonly IWoundRepository woundRepository;
        private readonly IAttributeRepository attributeRepository;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

        public WoundMapper(IWoundRepository woundRepository, IAttributeRepository attributeRepository, IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        public WoundGraphDto Map(WoundGraph woundGraph)
        {
            // Only labels, order and visibility flags are copied; MeasurementDataList starts out
            // as an empty list.
            var graphDto = new WoundGraphDto
            {
                IsAreaVisible = woundGraph.Row.isAreaVisible,
                IsAreaReductionVisible = woundGraph.Row.isAreaReductionVisible,
                IsMaxDepthVisible = woundGraph.Row.isMaxDepthVisible,
                IsMeanDepthVisible = woundGraph.Row.isMeanDepthVisible,
                IsPerimeterVisible = woundGraph.Row.isPerimeterVisible,
                IsVolumeVisible = woundGraph.Row.isVolumeVisible,
                Label = woundGraph.Row.name,
                OrderIndex = woundGraph.Row.orderIndex,
                AttributeTypeKey = woundGraph.Row.attributeTypeKey,
                MeasurementDataList = new List<MeasurementDataDto>()
            };

            return graphDto;
        }

        public WoundDto Map(Wound wound)
        {
            // The current state is fetched again for each wound, so mapping a list of wounds makes
            // one repository call and one definition lookup per wound.
            WoundState woundState = woundRepository.GetCurrentWoundStateForWound(wound.Id);
            AssessmentTypeData woundStateDefinition = assessmentTypeDataLoader.Get(woundState.AssessmentTypeVersionId);
            // The lookup chosen by the state's AttributeLookupId decides IsActive, so whether a
            // wound is active comes from its current state.
            AttributeLookup attributeLookup = woundStateDefinition.GetWoundStateAttributeLookup(woundState.AttributeLookupId);

            var map = new WoundDto
            {
                Id = wound.Id,
                Abbreviation = wound.AbbreviatedText,
                AnatomyId = wound.Row.anatomyFk,
                AuxText = wound.Row.auxText,
                PatientId = wound.Row.patientFk,
                Label = wound.Label,
                CoorX = wound.XCoordinate,
                CoorY = wound.YCoordinate,
                WoundState = Map(woundState),
                IsActive = attributeLookup.IsActiveWoundState,
                Index = wound.Row.woundIndex ?? GetUnsyncedWoundIndex(wound.Row.serverChangeDate)
            };

            // The zone id is sent next to the offset date time, so clients can rebuild the
            // baseline date in its own zone and not only at a fixed offset.
            map.BaselineDate = wound.BaselineDate.ToApiOffsetDateTime(true);
            map.BaselineTimeZoneId = wound.BaselineDate.Zone.Id;

            return map;
        }

        /// <summary>
        /// Takes the absolute Unix tick count modulo int.MaxValue, which gives a value from 0 to
        /// int.MaxValue - 1. For example, 15,000,000,000 ticks minus 6 × 2,147,483,647 leaves
        /// 2,115,098,118.
        /// </summary>
        private static int GetUnsyncedWoundIndex(Instant rowServerChangeDate)
        {
            return Convert.ToInt32(Math.Abs(rowServerChangeDate.ToUnixTimeTicks()) % int.MaxValue);
        }

        public WoundStateDto Map(WoundState woundState)
        {
            // A null state maps to null, so callers must allow a WoundStateDto that is missing.
            if (woundState == null)
            {
                return null;
            }

            AssessmentTypeData woundStateDefinition = assessmentTypeDataLoader.Get(woundState.AssessmentTypeVersionId);
            AttributeType attributeType = woundStateDefinition.GetWoundStateAttributeType();

            var notes = new List<NoteDto>();

            // Every stored attribute must exist in the state's definition, or MapToNoteDto throws
            // and the whole mapping fails.
            var woundStateAttributes = woundRepository.GetWoundStateAttributes(woundState.Id)
                .Select(woundStateAttribute => MapToNoteDto(woundStateAttribute, woundStateDefinition)).ToList();

            AttributeLookup woundStateAttributeLookup = woundStateDefinition.GetWoundStateAttributeLookup(woundState.AttributeLookupId);
            // The state is shown as a note of the definition's wound state attribute type, built
            // from the lookup's text, and it is added first, ahead of the stored attributes.
            var state = new NoteDto
            {
                AttributeTypeId = attributeType.Id,
                Value = NoteValue.CreateByType(attributeType.DataType, woundStateAttributeLookup.Text)
            };
            notes.Add(state);

            notes.AddRange(woundStateAttributes);

            var map = new WoundStateDto
            {
                Id = woundState.Id,
                Date = woundState.Date.ToApiOffsetDateTime(true),
                TimeZoneId = woundState.Date.Zone.Id,
                AssessmentId = woundState.SeriesId,
                WoundId = woundState.WoundId,
                Notes = notes,
                AssessmentTypeId = woundStateDefinition.AssessmentTypeVersion.AssessmentTypeId,
                DefinitionVersion = woundStateDefinition.AssessmentTypeVersion.DefinitionVersion,
                CanDelete = !woundState.HasSeriesId
            };

            return map;
        }

        private NoteDto MapToNoteDto(WoundStateAttribute woundStateAttribute, AssessmentTypeData woundStateDefinition)
        {
            // An attribute type that is not in the definition is a data error, so an exception is
            // thrown instead of skipping the note.
            if (!woundStateDefinition.TryGetAttributeType(woundStateAttribute.AttributeTypeId, out AttributeType attributeType))
            {
                throw new ApplicationException($"Unable to find attribute type for wound state attribute {woundStateAttribute.Id}");
            }

            var map = new NoteDto
            {
                Value = NoteValue.CreateFromDatabase(attributeType.DataType, woundStateAttribute.Id, woundStateAttribute.Value, AssessmentType.Type.W),
                AttributeTypeId = attributeType.Id
            };

            return map;
        }

        /// <summary>
        /// Leaves out coordinates, label, index, state and baseline, so the export carries only
        /// what is needed to create the wound again.
        /// </summary>
        public WoundCreateDto MapForExport(Wound wound)
        {
            var map = new WoundCreateDto
            {
                Id = wound.Id,
                AnatomyId = wound.Row.anatomyFk,
                AuxText = wound.Row.auxText,
                PatientId = wound.Row.patientFk
            };

            return map;
        }

        public WoundStateDisplayDto Map(WoundStateDisplay woundStateDisplay)
        {
            // The lookup text is loaded from the attribute repository each time, so each display
            // mapping makes one repository call.
            var attributeLookup = attributeRepository.GetAttributeLookup(woundStateDisplay.AttributeLookupId, true);

            var map = new WoundStateDisplayDto
            {
                Id = woundStateDisplay.Id,
                IsActive = woundStateDisplay.IsActive,
                AttributeLookupId = woundStateDisplay.AttributeLookupId,
                AttributeLookupText = attributeLookup.Text
            };

            return map;
        }
    }
}
