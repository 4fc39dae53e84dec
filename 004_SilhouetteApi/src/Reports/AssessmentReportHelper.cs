/*
 * Answers attribute-value lookups for one assessment report from five sources: patient notes,
 * wound attributes, the wound state, encounter attributes and order attributes. Each source is
 * loaded from its repository or service on first use and kept in a private field, and later
 * lookups are answered from that field. None of the cached fields is keyed by the id passed in. A
 * later call with a different patient, assessment, wound, encounter or order id therefore returns
 * the data loaded for the first id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Assessment;
using Silhouette.Api.Patient;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Reports
{
    public class AssessmentReportHelper : IAssessmentReportHelper
    {
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IWoundRepository woundRepository;
        private readonly IAssessmentService assessmentService;
        private readonly IPatientNotesQueryService patientNotesQueryService;
        private readonly IEncounterRepository encounterRepository;
        private readonly IOrderRepository orderRepository;
        /// <summary>
        /// Cached wound state; it stays null when none is found, so WoundState queries the
        /// repository again on each call in that case.
        /// </summary>
        private WoundState woundState;
        /// <summary>
        /// Each lookup maps an attribute type key or id to the raw stored value and is null until
        /// first used.
        /// </summary>
        private Dictionary<Guid, string> patientAttributeValues;
        private Dictionary<Guid, string> woundAttributeValues;
        private Dictionary<Guid, string> woundStateAttributeValues;
        private Dictionary<Guid, string> encounterAttributeValues;
        private Dictionary<Guid, string> orderAttributeValues;

        public AssessmentReportHelper(IAssessmentTypeDataLoader assessmentTypeDataLoader,
            IWoundRepository woundRepository,
            IAssessmentService assessmentService,
            IPatientNotesQueryService patientNotesQueryService,
            IEncounterRepository encounterRepository,
            IOrderRepository orderRepository)
        {
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.assessmentService = assessmentService ?? throw new ArgumentNullException(nameof(assessmentService));
            this.patientNotesQueryService = patientNotesQueryService ?? throw new ArgumentNullException(nameof(patientNotesQueryService));
            this.encounterRepository = encounterRepository ?? throw new ArgumentNullException(nameof(encounterRepository));
            this.orderRepository = orderRepository ?? throw new ArgumentNullException(nameof(orderRepository));
        }

        private WoundState WoundState(Guid woundId, Guid assessmentId)
        {
            if (woundState == null)
            {
                // SingleOrDefault gives null when the wound has no state for this assessment, and
                // throws if the query returns more than one.
                woundState = woundRepository.GetWoundStates(woundId, assessmentId, true).SingleOrDefault();
            }

            return woundState;
        }

        private Dictionary<Guid, string> PatientAttributeValues(Guid patientId)
        {
            if (patientAttributeValues == null)
            {
                patientAttributeValues = new Dictionary<Guid, string>();
                var notes = patientNotesQueryService.GetAllNotes(patientId);
                foreach (var patientNotesDto in notes)
                {
                    // Notes whose assessment type version cannot be loaded are skipped entirely,
                    // so none of their values enter the lookup.
                    var (success, data) = assessmentTypeDataLoader.TryGet(new AssessmentTypeVersionId(patientNotesDto.AssessmentTypeId, patientNotesDto.DefinitionVersion));
                    if (success)
                    {
                        foreach (var noteDto in patientNotesDto.Notes)
                        {
                            if (data.TryGetAttributeType(noteDto.AttributeTypeId, out var attributeType))
                            {
                                // if we only add the value if it doesn't exist already, we will get the value
                                // from the oldest assessment's data. This maintains backwards compatibility with
                                // how this list was built prior to this refactor (this bug is visible in both v3 and v4 if you
                                // update a wound in an existing assessment).
                                if (!patientAttributeValues.ContainsKey(attributeType.AttributeTypeKey))
                                    patientAttributeValues.Add(attributeType.AttributeTypeKey, noteDto.Value.DatabaseValue);
                            }
                        }
                    }
                }
            }

            return patientAttributeValues;
        }

        private Dictionary<Guid, string> WoundAttributeValues(Guid assessmentId)
        {
            if (woundAttributeValues == null)
            {
                woundAttributeValues = new Dictionary<Guid, string>();
                var attributes = assessmentService.GetWoundAttributes(assessmentId);
                foreach (var attribute in attributes)
                    woundAttributeValues.Add(attribute.attributeTypeFk, attribute.value);
            }

            return woundAttributeValues;
        }

        private Dictionary<Guid, string> WoundStateAttributeValues(Guid woundStateId)
        {
            if (woundStateAttributeValues == null)
            {
                woundStateAttributeValues = new Dictionary<Guid, string>();
                var attributes = woundRepository.GetWoundStateAttributes(woundStateId);
                // Add throws here too on a repeated attribute type id.
                foreach (var attribute in attributes)
                    woundStateAttributeValues.Add(attribute.attributeTypeFk, attribute.value);
            }

            return woundStateAttributeValues;
        }

        public bool TryGetPatientAttribute(Guid patientId, Guid attributeTypeKey, out string value)
        {
            // Patient values are keyed by AttributeTypeKey, so callers pass a key here, not an
            // attribute type id.
            return PatientAttributeValues(patientId).TryGetValue(attributeTypeKey, out value);
        }

        public bool TryGetWoundAttribute(Guid assessmentId, Guid attributeId, out string value)
        {
            return WoundAttributeValues(assessmentId).TryGetValue(attributeId, out value);
        }

        public bool TryGetWoundStateAttribute(Guid woundId, Guid assessmentId, AttributeType attributeType, out string value)
        {
            // With no wound state nothing can be resolved, so the lookup reports failure with a
            // null value.
            var assessmentWoundState = WoundState(woundId, assessmentId);
            if (assessmentWoundState == null)
            {
                value = null;
                return false;
            }

            // The wound state attribute is not read from stored attribute values. Its value is the
            // text of the lookup whose Id equals the state's AttributeLookupId. This branch
            // returns true even when no lookup matches, and value is then null.
            if (attributeType.AttributeTypeKey == Silhouette.DataAccess.WoundStateConstants.WoundStateAttributeTypeKey)
            {
                value = attributeType.Lookups.FirstOrDefault(lookup => lookup.Id == assessmentWoundState.AttributeLookupId)?.Text;
                return true;
            }

            // Other wound state attributes are matched by attributeType.Id, not by the
            // AttributeTypeKey checked above.
            return WoundStateAttributeValues(assessmentWoundState.Id).TryGetValue(attributeType.Id, out value);
        }

        public bool TryGetEncounterAttribute(Guid encounterId, Guid attributeTypeId, out string value)
        {
            if (encounterAttributeValues == null)
            {
                var attributes = encounterRepository.GetAttributes(encounterId);
                // ToDictionary throws if the encounter has two attributes with the same type id;
                // the result is cached for the first encounterId seen.
                encounterAttributeValues = attributes.ToDictionary(attribute => attribute.attributeTypeFk, attribute => attribute.Value);
            }

            return encounterAttributeValues.TryGetValue(attributeTypeId, out value);
        }

        public bool TryGetOrderAttribute(Guid orderId, Guid attributeTypeId, out string value)
        {
            if (orderAttributeValues == null)
            {
                var attributes = orderRepository.GetAttributes(orderId);
                // Built and cached the same way as the encounter lookup, keyed to the first
                // orderId seen.
                orderAttributeValues = attributes.ToDictionary(attribute => attribute.attributeTypeFk, attribute => attribute.value);
            }

            return orderAttributeValues.TryGetValue(attributeTypeId, out value);
        }
    }
}
