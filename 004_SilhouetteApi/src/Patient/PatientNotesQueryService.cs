/*
 * Builds the full set of note DTOs for one patient. It loads the patient and their notes, then
 * merges the attribute rows stored for the patient with rows the details mapper derives from the
 * patient record and the details note. The merged attributes are then split per note by foreign
 * key. Each note resolves its attribute types against the definition for its own assessment-type
 * version, and attributes that version does not define are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Note;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.Patient.Dtos;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Repositories;
using Domain = Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Patient
{
    public class PatientNotesQueryService : IPatientNotesQueryService
    {
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IPatientToPatientAttributeMapper patientDetailsMapper;
        private readonly IPatientNoteRepository patientNoteRepository;

        public PatientNotesQueryService(
            IAssessmentTypeDataLoader assessmentTypeDataLoader,
            IPatientToPatientAttributeMapper patientDetailsMapper,
            IPatientNoteRepository patientNoteRepository)
        {
            this.assessmentTypeDataLoader = assessmentTypeDataLoader;
            this.patientDetailsMapper = patientDetailsMapper;
            this.patientNoteRepository = patientNoteRepository ?? throw new ArgumentNullException(nameof(patientNoteRepository));
        }

        public IReadOnlyCollection<PatientNotesDto> GetAllNotes(Guid patientId)
        {
            // A missing patient yields null, which callers can tell apart from a patient with an
            // empty list.
            Domain.Patient patient = Domain.Patient.Load(patientId);

            if (patient == null)
            {
                return null;
            }

            IReadOnlyList<Domain.PatientNote> patientNotes = patientNoteRepository.GetByPatient(patientId);

            // First throws if the patient has no details note. That note is required as input to
            // the mapper below.
            Domain.PatientNote patientDetails = patientNotes
                .First(pn => pn.AssessmentTypeId == PatientDetailsIds.DetailsAssessmentTypeId);

            List<PatientAttribute_rowdata> patientApiSpecificAttributes =
                PatientAttribute.SelectByPatient(patientId);

            // The mapper may return null entries for attributes it cannot produce, so those are
            // filtered out before loading.
            IEnumerable<PatientAttribute_rowdata> patientDobAndGenderAttributes =
                patientDetailsMapper.MapPatientToAttributes(patient, patientDetails)
                    .Where(row => row != null);

            // Stored and derived rows are merged into one list, so each note below picks out its
            // own rows by patientNoteFk.
            List<PatientAttribute> allPatientAttributes = patientApiSpecificAttributes
                .Concat(patientDobAndGenderAttributes)
                .Select(PatientAttribute.Load)
                .ToList();

            return patientNotes.Select(patientNote => MapPatientNote(patientNote, allPatientAttributes)).ToList();
        }

        private PatientNotesDto MapPatientNote(Domain.PatientNote patientNote, List<PatientAttribute> allPatientAttributes)
        {
            // The definition is fetched per note by version id, so notes of different types or
            // versions resolve attributes independently.
            AssessmentTypeData assessmentTypeData = assessmentTypeDataLoader.Get(patientNote.AssessmentTypeVersionId);

            return new PatientNotesDto
            {
                PatientId = patientNote.PatientId,
                AssessmentTypeId = patientNote.AssessmentTypeId,
                DefinitionVersion = patientNote.DefinitionVersion,
                Notes = allPatientAttributes
                    .Where(pa => pa.Row.patientNoteFk == patientNote.Id)
                    .Select(pa => MapPatientAttributeToNoteDto(pa, assessmentTypeData))
                    .Where(note => note != null)
                    .ToArray()
            };
        }

        private NoteDto MapPatientAttributeToNoteDto(PatientAttribute patientAttribute, AssessmentTypeData attributeData)
        {
            // Returns null for an attribute whose type is absent from this version's definition,
            // and MapPatientNote filters those nulls out.
            if (attributeData.TryGetAttributeType(patientAttribute.attributeTypeFk, out AttributeType attributeType))
            {
                return NoteService.Map(patientAttribute, attributeType.Row, Domain.AssessmentType.Type.Assessment);
            }

            return null;
        }
    }
}
