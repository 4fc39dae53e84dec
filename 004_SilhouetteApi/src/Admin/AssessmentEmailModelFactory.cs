/*
 * Builds the model that an email template renders for one assessment, starting from an assessment
 * type version and optional assessment and patient ids. Create first makes a base model whose
 * nested parts hold empty values. When an assessment id is given, it loads the assessment, its
 * signature, the latest linked order and that order's encounter. It then adds assessment and
 * patient note groups, the patient's unit name and, for wound assessment types, the wound and
 * wound states. Each note group comes from a definition's attribute sets: every attribute type
 * included in output becomes a Note, valued from stored data by attribute type id, or an empty
 * string when nothing is stored.
 */
using NodaTime;
using Silhouette.Api.Assessment;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Note;
using Silhouette.Api.Patient;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using Silhouette.Shared.Settings;
using Silhouette.Shared.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Admin
{
    using Order = Silhouette.DataAccess.Domain.Order;
    using Email = Silhouette.Email;
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    using Note = Silhouette.Email.Template.Models.Note;
    using NoteGroup = Silhouette.Email.Template.Models.NoteGroup;

    public sealed class AssessmentEmailModelFactory : IAssessmentEmailModelFactory
    {
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IPatientRepository patientRepository;
        private readonly IPatientNotesQueryService patientNotesQueryService;
        private readonly IUnitRepository unitRepository;
        private readonly IAssessmentService assessmentService;
        private readonly IWoundRepository woundRepository;
        private readonly IDateTimeZoneProvider dateTimeZoneProvider;
        private readonly IEncounterRepository encounterRepository;
        private readonly IOrderRepository orderRepository;
        private readonly IAssessmentTypeDataLoader dataLoader;
        private readonly IOrderToOrderAttributeMapper orderAttributeMapper;
        private readonly IMeasurementCalculator measurementCalculator;
        private readonly IDirectoryManager directoryManager;

        /// <summary>
        /// Every dependency is required, and any null argument throws ArgumentNullException before
        /// the factory can be used.
        /// </summary>
        public AssessmentEmailModelFactory(
            IAssessmentTypeDataLoader dataLoader,
            IAssessmentRepository assessmentRepository, 
            IPatientRepository patientRepository,
            IPatientNotesQueryService patientNotesQueryService,
            IUnitRepository unitRepository, 
            IAssessmentService assessmentService,
            IWoundRepository woundRepository,
            IDateTimeZoneProvider dateTimeZoneProvider,
            IEncounterRepository encounterRepository,
            IOrderRepository orderRepository,
            IOrderToOrderAttributeMapper orderMapper, 
            IMeasurementCalculator measurementCalculator,
            IDirectoryManager directoryManager)
        {
            this.dataLoader = dataLoader ?? throw new ArgumentNullException(nameof(dataLoader));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.patientNotesQueryService = patientNotesQueryService ?? throw new ArgumentNullException(nameof(patientNotesQueryService));
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.assessmentService = assessmentService ?? throw new ArgumentNullException(nameof(assessmentService));
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.dateTimeZoneProvider = dateTimeZoneProvider ?? throw new ArgumentNullException(nameof(dateTimeZoneProvider));
            this.encounterRepository = encounterRepository ?? throw new ArgumentNullException(nameof(encounterRepository));
            this.orderRepository = orderRepository ?? throw new ArgumentNullException(nameof(orderRepository));
            orderAttributeMapper = orderMapper ?? throw new ArgumentNullException(nameof(orderMapper));
            this.measurementCalculator = measurementCalculator ?? throw new ArgumentNullException(nameof(measurementCalculator));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
        }

        /// <summary>
        /// Only the type version id is required. Without an assessment id the model describes a
        /// blank assessment of that type. Without a patient id the patient notes come from the
        /// currently active patient-note types and have empty values.
        /// </summary>
        public Email.Template.Models.Assessment Create(Guid assessmentTypeVersionId, Guid? assessmentId = null, Guid? patientId = null )
        {
            // Guid.Empty is rejected here because the definition load below needs a real version
            // id.
            if (assessmentTypeVersionId == Guid.Empty)
            {
                throw new ArgumentException("An assessment type Id is required.", nameof(assessmentTypeVersionId));
            }


            // Stays null unless a stored assessment is loaded, and every later step accepts null
            // to mean that there is no stored data.
            AssessmentDto assessmentDto = null;

            var assessmentTypeData = dataLoader.Get(assessmentTypeVersionId);

            Email.Template.Models.Assessment assessmentModel = CreateBaseModel(assessmentId, patientId, assessmentTypeData.AssessmentTypeVersion);

            // An assessment id equal to Guid.Empty is treated the same as no id, so nothing is
            // loaded for it.
            if (assessmentId.HasValue && assessmentId.Value != Guid.Empty)
            {
                assessmentDto = this.assessmentService.Get(assessmentId.Value, false);
                // The stored date is converted with the assessment's own time zone id, and both
                // display strings are derived from that converted value.
                assessmentModel.Date = DateHelper.FromApi(dateTimeZoneProvider, assessmentDto.Date, assessmentDto.TimeZoneId);
                assessmentModel.DateTimeDisplay= assessmentModel.Date.ToOrganisationDateTimeString();
                assessmentModel.DateDisplay = assessmentModel.Date.ToOrganisationDateString();

                // Without a signature, the empty defaults set in CreateBaseModel stay in place:
                // Guid.Empty, empty strings and DateTime.MinValue.
                AssessmentSignature assessmentSignature = assessmentRepository.GetAssessmentSignature(assessmentId.Value);
                if (assessmentSignature != null)
                {
                    assessmentModel.AssessmentSignature.UserId = assessmentSignature.UserId;
                    assessmentModel.AssessmentSignature.Name = assessmentSignature.NameAndCredentials;
                    assessmentModel.AssessmentSignature.DateUtc = assessmentSignature.SignedDate;
                    // The signed date is treated as UTC and shown in the assessment's time zone,
                    // not in the signer's.
                    assessmentModel.AssessmentSignature.DateDisplay = DateHelper.FromApi(dateTimeZoneProvider, assessmentSignature.SignedDate.ToOffsetDateTimeInUtc(), assessmentDto.TimeZoneId).ToOrganisationDateTimeString();
                }

                // Only the latest linked order is used. The encounter is reached through that
                // order, so an assessment with no linked order gets no encounter either.
                var order = this.orderRepository.GetLatestLinkedOrderForAssessment(assessmentId.Value);
                if (order != null)
                {
                    // PopulateOrder and PopulateEncounter write into these objects, so each must
                    // be created before its Populate call.
                    assessmentModel.Order = new Email.Template.Models.Order();
                    PopulateOrder(assessmentModel, order);

                    var encounter = this.encounterRepository.Get(order.EncounterId);
                    if (encounter != null)
                    {
                        assessmentModel.Encounter = new Email.Template.Models.Encounter();
                        PopulateEncounter(assessmentModel, encounter);
                    }
                }
            }

            // This runs even when no assessment was loaded. The groups then follow the
            // definition's structure and every note value is an empty string.
            assessmentModel.NoteGroups = GetAssessmentNotes(assessmentTypeData, assessmentDto);

            // This replaces the empty list from the base model, and it runs whether or not a
            // patient id was given.
            assessmentModel.Patient.NoteGroups = GetPatientNotes(patientId);
            if (patientId.HasValue)
            {
                // Stays empty when the patient is not found, so the template still receives a
                // string.
                string unitName = string.Empty;
                Silhouette.DataAccess.Domain.Patient patient = this.patientRepository.Get(patientId.Value, false);
                if(patient != null)
                {
                    unitName = GetUnitName(patient.Row.unitFk);
                }

                assessmentModel.Patient.UnitName = unitName;
            }

            // Wound data is added only for wound assessment types. For other types the Wound and
            // WoundState keep their empty base values.
            if (assessmentTypeData.AssessmentTypeVersion.AssessmentTypeType == AssessmentType.Type.Wound)
            {
                this.PopulateWound(assessmentModel, assessmentDto);

                // The wound state set comes from this assessment's own definition. PopulateWound
                // instead loads the definition that recorded the current wound state.
                var woundStateSet = assessmentTypeData.GetWoundStateAttributeSet();

                this.PopulateAssessmentWoundState(assessmentModel, assessmentDto, woundStateSet);
            }

            return assessmentModel;
        }

        /// <summary>
        /// Returns an empty string when the unit or its row is missing. GetNoteValues also relies
        /// on this when it resolves unit-list values.
        /// </summary>
        private string GetUnitName(Guid unitId)
        {
            var unit = this.unitRepository.Get(unitId, false);
            if(unit?.Row == null)
            {
                return string.Empty;
            }

            return unit.Row.name;
        }

        /// <summary>
        /// Pre-fills every nested object and list that the template and the Populate methods use,
        /// so later steps can assign members without creating parents. A missing assessment or
        /// patient id becomes Guid.Empty.
        /// </summary>
        private static Email.Template.Models.Assessment CreateBaseModel(Guid? assessmentId, Guid? patientId, AssessmentTypeVersion assessmentType)
        {
            var assessment = new Email.Template.Models.Assessment
            {
                Id = assessmentId ?? Guid.Empty,
                NoteGroups = new List<NoteGroup>(),
                WoundState = new Email.Template.Models.WoundState
                {
                    Notes = new List<Note>()
                },
                Wound = new Email.Template.Models.Wound
                {
                    CurrentWoundState = new Email.Template.Models.WoundState
                    {
                        Notes = new List<Note>()
                    }
                },
                AssessmentType = new Email.Template.Models.AssessmentType
                {
                    Id = assessmentType.AssessmentTypeId,
                    Description = assessmentType.Description,
                    Name = assessmentType.Name,
                    Type = assessmentType.AssessmentTypeType,
                    DefinitionVersion = assessmentType.DefinitionVersion
                },
                Patient = new Email.Template.Models.Patient
                {
                    NoteGroups = new List<NoteGroup>(),
                    UnitName = string.Empty,
                    Id = patientId ?? Guid.Empty
                },
                AssessmentSignature = new Email.Template.Models.AssessmentSignature
                {
                    UserId = Guid.Empty,
                    Name = string.Empty,
                    DateUtc = DateTime.MinValue,
                    DateDisplay = string.Empty,
                }
            };
            return assessment;
        }

        /// <summary>
        /// Fills the wound only when the assessment has a wound id and the wound exists. Otherwise
        /// the base model's empty Wound and CurrentWoundState are kept.
        /// </summary>
        private void PopulateWound(Email.Template.Models.Assessment model, AssessmentDto assessmentDto)
        {
            if(assessmentDto != null)
            {
                if (assessmentDto.WoundId.HasValue)
                {
                    var wound = this.woundRepository.Get(assessmentDto.WoundId.Value, false);
                    if (wound != null)
                    {
                        model.Wound.Id = wound.Id;
                        model.Wound.AnatomyId = wound.Row.anatomyFk;
                        model.Wound.AbbreviatedText = wound.AbbreviatedText;
                        model.Wound.AuxText = wound.Row.auxText;
                        // A null coordinate or index becomes the default value of its type.
                        model.Wound.XCoordinate = wound.XCoordinate ?? default;
                        model.Wound.YCoordinate = wound.YCoordinate ?? default;
                        model.Wound.Index = wound.Row.woundIndex ?? default;
                        model.Wound.Label = wound.Label;

                        // The current wound state may have been recorded under a different
                        // assessment type version, so its attribute set is loaded from that
                        // state's own version id.
                        WoundState woundState = this.woundRepository.GetCurrentWoundStateForWound(wound.Id);
                        if (woundState != null)
                        {
                            AssessmentTypeData assessmentData = this.dataLoader.Get(woundState.AssessmentTypeVersionId);
                            var attributeSet = assessmentData.GetWoundStateAttributeSet();

                            model.Wound.CurrentWoundState = CreateWoundState(woundState, attributeSet);
                        }
                    }
                }
            }
        }

        private void PopulateAssessmentWoundState(Email.Template.Models.Assessment model, AssessmentDto assessmentDto, DataAccess.Domain.AttributeSet woundStateSet)
        {
            // Needs both a wound id and a stored assessment id, because a wound state is looked up
            // by that pair.
            if ((assessmentDto?.WoundId == null) || (!assessmentDto.Id.HasValue))
            {
                return;
            }

            // SingleOrDefault throws if more than one wound state matches the pair. When none
            // matches, the base model's empty WoundState stays.
            var woundState = this.woundRepository.GetWoundStates(assessmentDto.WoundId.Value, assessmentDto.Id.Value, false).SingleOrDefault();

            if (woundState != null)
            {
                model.WoundState = CreateWoundState(woundState, woundStateSet);
            }
        }

        /// <summary>
        /// Returns null for a null state. The state's value and text come from the lookup entry of
        /// the set's wound-state attribute type whose id matches the stored lookup id.
        /// </summary>
        private Email.Template.Models.WoundState CreateWoundState(WoundState woundState, DataAccess.Domain.AttributeSet woundStateSet)
        {
            if (woundState == null)
            {
                return null;
            }

            AttributeType attributeType = woundStateSet.GetWoundStateAttributeType();
            // Single throws unless exactly one lookup matches, so a state whose lookup id is
            // missing from this set cannot be converted.
            AttributeLookup lookup = attributeType.Lookups.Single(lookup => lookup.Id == woundState.AttributeLookupId);
            return new Email.Template.Models.WoundState
            {
                Id = woundState.Id,
                Value = lookup.Value,
                Text = lookup.Text,
                Date = woundState.Date,
                DateTimeDisplay = woundState.Date.ToOrganisationDateTimeString(),
                DateDisplay = woundState.Date.ToOrganisationDateString(),
                Notes = GetWoundStateNotes(woundState.Id, woundStateSet),
                Variable = attributeType.VariableName
            };
        }

        /// <summary>
        /// Makes one note per stored attribute of the wound state, in the order the repository
        /// returns them. These notes are not filtered by IncludeInOutput.
        /// </summary>
        private List<Note> GetWoundStateNotes(Guid woundStateId, DataAccess.Domain.AttributeSet woundStateSet)
        {
            var notes = new List<Note>();
            List<WoundStateAttribute> woundStateAttributes = woundRepository.GetWoundStateAttributes(woundStateId);
            if (woundStateAttributes == null || !woundStateAttributes.Any())
            {
                return notes;
            }

            foreach (var woundStateAttribute in woundStateAttributes)
            {
                // First throws if a stored attribute's type is not in the given set.
                var attributeType = woundStateSet.AttributeTypes.First(type => type.Id == woundStateAttribute.AttributeTypeId);
                object value = AttributeType.CreateActualValue(attributeType.Row, woundStateAttribute.Value);

                var note = new Note
                {
                    Name = attributeType.Row.name,
                    VariableName = attributeType.VariableName,
                    NoteType = attributeType.DataType,
                    Value = value ?? string.Empty
                };

                notes.Add(note);
            }

            return notes;
        }

        /// <summary>
        /// With no loaded assessment or no notes, an empty dictionary is passed on, so every note
        /// in the resulting groups has an empty string value.
        /// </summary>
        private IEnumerable<NoteGroup> GetAssessmentNotes(AssessmentTypeData assessmentData, AssessmentDto assessmentDto)
        {
            Dictionary<Guid, object> noteValues = new Dictionary<Guid, object>();
            if (assessmentDto?.Notes != null)
            {
                noteValues = GetNoteValues(assessmentDto.Notes, assessmentData);
            }

            return GetNoteGroups(assessmentData, noteValues, assessmentDto?.Id);
        }

        private IEnumerable<NoteGroup> GetPatientNotes(Guid? patientId)
        {
            var patientNotes = new List<NoteGroup>();

            // With a patient id, the current-or-active patient-note type versions are used.
            // Without one, only the active versions are used.
            IReadOnlyList<AssessmentTypeVersion> activePatientNoteAssessmentTypes = patientId.HasValue
                ? assessmentRepository.GetCurrentOrActivePatientNoteAssessmentTypeVersions(patientId.Value)
                : assessmentRepository.GetActivePatientNoteAssessmentTypeVersions();

            if (!activePatientNoteAssessmentTypes.Any())
            {
                return patientNotes;
            }

            var noteValues = new Dictionary<Guid, object>();

            if (patientId.HasValue)
            {
                var results = patientNotesQueryService.GetAllNotes(patientId.Value);
                if (results != null)
                {
                    // Notes from every result are flattened into one collection. Null definition
                    // data makes GetNoteValues load each attribute type by id.
                    var notes = results.SelectMany(pn => pn.Notes).ToList();
                    noteValues = GetNoteValues(notes, null);
                }
            }

            // The same value dictionary serves every type version. A null assessment id means
            // image notes here get an empty measurement model and no summary.
            foreach (var assessmentType in activePatientNoteAssessmentTypes)
            {
                var assessmentData = dataLoader.Get(assessmentType.Id);

                IReadOnlyList<NoteGroup> notes = GetNoteGroups(assessmentData, noteValues, null);
                patientNotes.AddRange(notes);
            }

            return patientNotes;
        }

        /// <summary>
        /// Yields one group per attribute set, excluding the wound-state set. Attribute types not
        /// included in output are skipped, and a definition with no sets yields an empty list.
        /// </summary>
        private IReadOnlyList<NoteGroup> GetNoteGroups(AssessmentTypeData data, IReadOnlyDictionary<Guid, object> noteValues, Guid? assessmentId)
        {
            var noteGroups = new List<NoteGroup>();
            if (data?.Sets == null || !data.Sets.Any())
            {
                return noteGroups;
            }

            // The wound-state set is left out because wound states are added separately through
            // PopulateAssessmentWoundState and PopulateWound.
            IReadOnlyList<AttributeSet> attributeSets = data.GetAttributeSetsExcludingWoundState().ToList();

            foreach (AttributeSet set in attributeSets)
            {
                var notes = new List<Note>();

                var group = new NoteGroup
                {
                    Name = set.Row.name
                };

                // A set with null attribute types still yields a group, but its Notes list is
                // empty.
                if (set.AttributeTypes != null)
                    foreach (var attributeType in set.AttributeTypes.Where(AttributeType.IncludeInOutput))
                    {
                        object value = null;
                        // A missing key leaves value null, and the initializer below turns that
                        // into an empty string.
                        noteValues?.TryGetValue(attributeType.Id, out value);

                        var note = new Note
                        {
                            Name = attributeType.Name,
                            VariableName = attributeType.VariableName,
                            NoteType = attributeType.DataType,
                            Value = value ?? string.Empty
                        };

                        // Summary measurements for an image-capture note are fetched only when the
                        // note has images and an assessment id is known. Otherwise an empty
                        // Measurement is assigned so the field is not null.
                        if (note.NoteType == AttributeTypeDataType.ImageCaptureType)
                        {
                            if (note.HasImages && assessmentId.HasValue)
                            {
                                note.ImageSummaryMeasurementValues = this.GetSummaryMeasurements(assessmentId.Value, attributeType.Id);
                                note.ImageSummaryMeasurements = CreateMeasurementModel(note.ImageSummaryMeasurementValues);
                            }
                            else
                            {
                                note.ImageSummaryMeasurements = new Email.Template.Models.Measurement();
                            }
                        }

                        notes.Add(note);
                    }

                group.Notes = notes;
                noteGroups.Add(group);
            }

            return noteGroups;
        }

        /// <summary>
        /// Maps attribute type id to a display value. Notes whose attribute type cannot be found,
        /// or whose data type is not included in output, are left out.
        /// </summary>
        private Dictionary<Guid, object> GetNoteValues(IReadOnlyCollection<NoteDto> notes, AssessmentTypeData data)
        {
            var noteValues = new Dictionary<Guid, object>();
            foreach (var assessmentNote in notes)
            {
                AttributeType attributeType = null;

                // The definition is checked first. If it is null or lacks the id, the attribute
                // type is loaded directly by its id.
                data?.TryGetAttributeType(assessmentNote.AttributeTypeId, out attributeType);
                if (attributeType == null)
                {
                    attributeType = AttributeType.Load(assessmentNote.AttributeTypeId);
                }

                if (attributeType != null && attributeType.DataType.IncludeInOutput())
                {
                    var value = AttributeType.CreateActualValue(attributeType.Row,
                        assessmentNote.Value?.DatabaseValue);

                    // For unit-list notes, a value whose text parses as a GUID is replaced by that
                    // unit's name, or by an empty string if the unit is not found. A value that
                    // does not parse stays as it is.
                    if (assessmentNote.Value?.Type == AttributeTypeDataType.UnitListType)
                    {
                        var unitId = value?.ToString() ?? string.Empty;
                        if (Guid.TryParse(unitId, out var unitGuid))
                        {
                            value = GetUnitName(unitGuid);
                        }
                    }

                    // For image-capture notes, the converted value is replaced by the list of
                    // image models whenever the note carries images.
                    if (assessmentNote.Value?.Type == AttributeTypeDataType.ImageCaptureType)
                    {
                        var images = assessmentNote.Value.Images;
                        if (images != null)
                        {
                            value = GetImages(images);
                        }
                    }

                    // Dictionary.Add throws if two notes share an attribute type id, as can happen
                    // with notes flattened from several patient note results.
                    noteValues.Add(assessmentNote.AttributeTypeId, value);
                }
            }
            return noteValues;
        }

        /// <summary>
        /// Builds one image model per DTO, with its path, file name and measurements. The result is
        /// ordered by date, newest first.
        /// </summary>
        private List<Email.Template.Models.Image> GetImages(IEnumerable<ImageDto> imageDtos)
        {
            var images = new List<Email.Template.Models.Image>();
            foreach (var imageDto in imageDtos)
            {
                // The file name is the last segment of the path the directory manager returns for
                // the image id.
                var sdrFile = this.directoryManager.GetSdrPath(imageDto.Id.ToString());
                var fileName = System.IO.Path.GetFileName(sdrFile);

                var image = new Email.Template.Models.Image
                {
                    Id = imageDto.Id,
                    FilePath = sdrFile,
                    FileName = fileName,
                    Measurements = new Email.Template.Models.Measurement(),
                    Date = imageDto.Date
                };

                // This replaces the empty Measurement set in the initializer with the calculated
                // one.
                image.Measurements = GetImageMeasurements(imageDto.Id);
                images.Add(image);
            }
            // Dates are compared by instant, so images taken in different offsets are ordered by
            // when they actually occurred.
            return images.OrderByDescending(image => image.Date, OffsetDateTime.Comparer.Instant).ToList();
        }

        /// <summary>
        /// A null input yields a model with no values filled in. Otherwise values are formatted
        /// with organisation settings and missing ones become empty strings.
        /// </summary>
        private static Email.Template.Models.Measurement CreateMeasurementModel(Measurements rawMeasurements)
        {
            Email.Template.Models.Measurement measurements = new Email.Template.Models.Measurement();

            if (rawMeasurements != null)
            {
                var measurementDto = new MeasurementDto(rawMeasurements, OrganisationSettings.Instance);

                measurements.Area = measurementDto.Area ?? string.Empty;
                measurements.IslandArea = measurementDto.IslandArea ?? string.Empty;
                measurements.Perimeter = measurementDto.Perimeter ?? string.Empty;
                measurements.Ruler = measurementDto.Ruler ?? string.Empty;
                measurements.Length = measurementDto.Length ?? string.Empty;
                measurements.Width = measurementDto.Width ?? string.Empty;
                measurements.MeanDepth = measurementDto.MeanDepth ?? string.Empty;
                measurements.MaxDepth = measurementDto.MaxDepth ?? string.Empty;
                measurements.Volume = measurementDto.Volume ?? string.Empty;
                measurements.AreaReduction = MeasurementsHelper.GetFormattedAreaReductionString(rawMeasurements);

            }



            return measurements;
        }

        private Email.Template.Models.Measurement GetImageMeasurements(Guid imageCaptureId)
        {
            Silhouette.DataAccess.DataTypes.Measurements imageMeasurements = measurementCalculator.GetImageMeasurements(imageCaptureId);

            return CreateMeasurementModel(imageMeasurements); 
        }

        /// <summary>
        /// The result can be null, and CreateMeasurementModel turns null into an empty model.
        /// </summary>
        private Silhouette.DataAccess.DataTypes.Measurements GetSummaryMeasurements(Guid assessmentId, Guid imageCaptureAttributeTypeId)
        {
            Silhouette.DataAccess.DataTypes.Measurements summaryMeasurements = measurementCalculator.GetSummaryMeasurements(assessmentId, imageCaptureAttributeTypeId);
            return summaryMeasurements;
        }

        /// <summary>
        /// Expects model.Encounter to exist already. Note groups follow the encounter's own
        /// definition version, not the assessment's.
        /// </summary>
        private void PopulateEncounter(Email.Template.Models.Assessment model, Encounter encounter)
        {
            var attributes = this.encounterRepository.GetAttributes(encounter.Id, false);
            var definition = this.dataLoader.Get(encounter.AssessmentTypeVersionId);

            model.Encounter.Id = encounter.Id;
            model.Encounter.NoteGroups = MapNotesGroups(definition, attributes);
        }

        /// <summary>
        /// Expects model.Order to exist already. The attribute collection from the repository is
        /// extended in place before mapping.
        /// </summary>
        private void PopulateOrder(Email.Template.Models.Assessment model, Order order)
        {
            var attributes = this.orderRepository.GetAttributes(order.Id, false);
            var definition = this.dataLoader.Get(order.AssessmentTypeVersionId);

            // Values held in the order's own columns are turned into attribute objects and
            // appended. If an attribute type appears in both sources, MapNotesGroups uses the
            // repository one, because FirstOrDefault finds it first.
            IReadOnlyCollection<Silhouette.DataAccess.Domain.RowClasses.OrderAttribute_rowdata> attributesFromColumns = orderAttributeMapper.MapOrderToAttributes(order);
            foreach(var attributeData in attributesFromColumns)
            {
                attributes.Add(Silhouette.DataAccess.Domain.OrderAttribute.CreateNew(order.Id, attributeData.attributeTypeFk, attributeData.value));
            }

            model.Order.Id = order.Id;
            model.Order.NoteGroups = MapNotesGroups(definition, attributes);
        }

        /// <summary>
        /// Unlike GetNoteGroups, every set of the definition is mapped with none excluded.
        /// Attribute types not included in output are skipped, and types with no stored attribute
        /// get an empty string value.
        /// </summary>
        private IEnumerable<NoteGroup> MapNotesGroups(AssessmentTypeData orderDefinition, IReadOnlyCollection<IAttributeDomainObject> attributeDomainObjects)
        {
            var attributeSets = new List<NoteGroup>();

            foreach (var set in orderDefinition.Sets)
            {
                var attributeSet = new NoteGroup
                {
                    Name = set.Row.name
                };

                var notes = new List<Note>();
                foreach (var attributeType in set.AttributeTypes.Where(AttributeType.IncludeInOutput))
                {
                    // This is a linear search per attribute type. Only the first match by
                    // attribute type id is used.
                    IAttributeDomainObject attributeDomainObject = attributeDomainObjects.FirstOrDefault(attributeDomainObject => attributeDomainObject.attributeTypeFk == attributeType.Id);
                    object value = null;
                    if (attributeDomainObject != null)
                    {
                        value = AttributeType.CreateActualValue(attributeType.Row, attributeDomainObject.value);
                    }

                    var note = new Note
                    {
                        Name = attributeType.Row.name,
                        VariableName = attributeType.VariableName,
                        NoteType = attributeType.DataType,
                        Value = value ?? string.Empty
                    };

                    notes.Add(note);
                }

                attributeSet.Notes = notes;
                attributeSets.Add(attributeSet);
            }
            return attributeSets;
        }


    }
}
