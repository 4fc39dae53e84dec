/*
 * Checks a progress note request before it is created and returns a list of errors, where an empty
 * list means the request passed. CanCreate first checks, in a fixed order, that any referenced
 * existing note is consistent, that the time zone is valid and that the patient exists. Each of
 * these checks returns a single error as soon as it fails. After that, three further checks on
 * assessments, inclusion permission and patient notes all run, and their errors are combined. The
 * caller supplies the assessment series and patient note types already loaded, and this class only
 * looks up the note, patient and type version data it needs.
 */
using Silhouette.Api.ProgressNote.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;

namespace Silhouette.Api.ProgressNote
{
	using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

	public class ProgressNoteValidator : IProgressNoteValidator
	{
		private readonly IProgressNoteRepository progressNoteRepository;
		private readonly IPatientRepository patientRepository;
		private readonly IAssessmentRepository assessmentRepository;
		private readonly IDateTimeZoneProvider timeZoneProvider;

		public ProgressNoteValidator(IDateTimeZoneProvider timeZoneProvider, IProgressNoteRepository progressNoteRepository, IPatientRepository patientRepository, IAssessmentRepository assessmentRepository)
		{
			this.timeZoneProvider = timeZoneProvider ?? throw new ArgumentNullException(nameof(timeZoneProvider));
			this.progressNoteRepository = progressNoteRepository ?? throw new ArgumentNullException(nameof(progressNoteRepository));
			this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
			this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
		}

		/// <summary>
		/// Null and empty lists are both ignored, so a check may return either when it finds
		/// nothing wrong.
		/// </summary>
		private static void AddErrorsIfNotNull(List<OperationError> errors, IReadOnlyList<OperationError> newErrors)
		{
			if (newErrors != null && newErrors.Count > 0)
			{
				errors.AddRange(newErrors);
			}
		}

		/// <summary>
		/// Series are the caller-loaded assessments that the note's Assessments ids are matched
		/// against. patientNoteTypes are the assessment types that the PatientNotes ids are matched
		/// against.
		/// </summary>
		public IReadOnlyList<OperationError> CanCreate(ProgressNoteDto progressNote, IReadOnlyCollection<AssessmentType> patientNoteTypes, IReadOnlyList<Series> series)
		{
			var errors = new List<OperationError>();
			Silhouette.DataAccess.Domain.ProgressNote existingProgressNote = null;

			// An existing note must belong to the same patient and to the same unit as the
			// request. The first mismatch found is returned as the only error.
			if (progressNote.ProgressNoteId != null && progressNote.ProgressNoteId != Guid.Empty)
			{
				existingProgressNote = progressNoteRepository.GetProgressNote(progressNote.ProgressNoteId.Value);
				if (existingProgressNote == null)
				{
					var error = new OperationError(nameof(ProgressNoteDto), $"Progress Note with Id: {progressNote.ProgressNoteId} not found.");
					errors.Add(error);
					return errors;
				}
				if(existingProgressNote.PatientId != progressNote.PatientId)
				{
					var error = new OperationError(nameof(ProgressNoteDto), $"Progress Note with Id: {progressNote.ProgressNoteId} does not belong to patient {progressNote.PatientId}.");
					errors.Add(error);
					return errors;
				}
				if (existingProgressNote.CreatedInUnitId != progressNote.CreatedInUnitId)
				{ 
					var error = new OperationError(nameof(ProgressNoteDto.CreatedInUnitId), $"Invalid CreatedInUnitId provided.");
					errors.Add(error);
					return errors;
				}
			}
			// NodaTime's GetZoneOrNull throws on a null id, so null must be rejected here, before
			// the lookup.
			if (progressNote.TimeZoneId == null)
			{
				var error = new OperationError(nameof(ProgressNoteDto.TimeZoneId), $"TimeZoneId can not be null.");
				errors.Add(error);
				return errors;
			}

			// An unknown zone id comes back as null rather than throwing, and is reported as an
			// invalid time zone.
			var timeZone = timeZoneProvider.GetZoneOrNull(progressNote.TimeZoneId);
			if (timeZone == null)
			{
				var error = new OperationError(nameof(ProgressNoteDto.TimeZoneId), $"'{progressNote.TimeZoneId}' is not a valid time zone.");
				errors.Add(error);
				return errors;
			}

			var patient = patientRepository.Get(progressNote.PatientId);
			if (patient == null)
			{
				var error = new OperationError(nameof(ProgressNoteDto), $"Invalid patient id.");
				errors.Add(error);
				return errors;
			}

			// All three checks run even when an earlier one fails. For example, an assessment of
			// another patient together with a missing details note yields two errors.
			AddErrorsIfNotNull(errors, ValidateAssessmentTypes(progressNote, series));
			AddErrorsIfNotNull(errors, ValidateCanIncludeInProgressNote(series, existingProgressNote));
			AddErrorsIfNotNull(errors, ValidatePatientNotes(progressNote.PatientNotes, patientNoteTypes));

			return errors;
		}

		/// <summary>
		/// A null series yields no errors here, because ValidateAssessmentTypes already reports it.
		/// Assessments already in the latest revision of an existing note are not checked again.
		/// Only newly added ones need a type version that allows inclusion, and the loop stops at
		/// the first that does not, so this returns at most one error.
		/// </summary>
		private IReadOnlyList<OperationError> ValidateCanIncludeInProgressNote(IReadOnlyList<Series> series, Silhouette.DataAccess.Domain.ProgressNote existingProgressNote)
		{
			var errors = new List<OperationError>();
			if (series == null)
			{
				return errors;
			}
			IReadOnlyList<Guid> existingAssessments = Array.Empty<Guid>();
			if (existingProgressNote != null)
			{
				var progressNoteRevision = progressNoteRepository.GetLatestByProgressNote(existingProgressNote.Id);
				existingAssessments = progressNoteRepository.GetAssessments(progressNoteRevision.Id);

			}

			foreach (var assessment in series.Where(assessment => !existingAssessments.Contains(assessment.Id)))
			{
				var assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(assessment.Row.assessmentTypeVersionFk);
				if (!assessmentTypeVersion.CanIncludeInProgressNote)
				{
					var error = new OperationError(nameof(ProgressNoteDto), $"Assessment '{assessmentTypeVersion.Name}' cannot be included in the Progress Notes report");
					errors.Add(error);
					return errors;
				}
			}

			return errors;
		}

		/// <summary>
		/// Each non-empty requested id must be found in the series. An id that is not found stops
		/// the check with one error. An assessment of another patient adds an error and the loop
		/// goes on, so several such ids give several errors, all with the same message as the
		/// not-found case.
		/// </summary>
		private IReadOnlyList<OperationError> ValidateAssessmentTypes(ProgressNoteDto progressNoteDto, IReadOnlyList<Series> assessments)
		{
			var errors = new List<OperationError>();
			if (assessments == null)
			{
				var error = new OperationError("assessments", $"Assessments cannot be null.");
				errors.Add(error);
				return errors;
			}

			foreach (var assessmentId in progressNoteDto.Assessments)
			{
				// An empty Guid is skipped; ids after it are still validated.
				if (assessmentId == Guid.Empty)
				{
					continue;
				}

				var progressNoteAssessment = assessments.FirstOrDefault(x => x.Id == assessmentId);
				if (progressNoteAssessment == null)
				{
					var error = new OperationError(nameof(ProgressNoteDto), $"Unable to find patient assessmentId {assessmentId}.");
					errors.Add(error);
					return errors;
				}
				if (progressNoteAssessment.PatientId != progressNoteDto.PatientId)
				{
					var error = new OperationError(nameof(ProgressNoteDto), $"Unable to find patient assessmentId {assessmentId}.");
					errors.Add(error);
				}
			}

			return errors;
		}

		/// <summary>
		/// The patient details type id must be among the requested patient notes, and each
		/// requested id must match a supplied type of the Patient kind. A null type list, or one
		/// containing a null entry, gives a single error before any matching is done.
		/// </summary>
		private IReadOnlyList<OperationError> ValidatePatientNotes(IReadOnlyList<Guid> patientNotes, IReadOnlyCollection<AssessmentType> patientNoteTypes)
		{
			var errors = new List<OperationError>();
			if(patientNotes == null || !patientNotes.Contains(PatientDetailsIds.DetailsAssessmentTypeId))
			{ 
				errors.Add(new OperationError(nameof(ProgressNoteDto.PatientNotes), $"Patient details patient note is required."));
				return errors;
			}

			if(patientNoteTypes == null || patientNoteTypes.Any(x => x == null))
			{
				errors.Add(new OperationError(nameof(ProgressNoteDto), $"Invalid patient note id."));
				return errors;
			}

			foreach (var patientNote in patientNotes)
			{
				// An id with no matching type stops the check. A type of the wrong kind adds an
				// error and the loop goes on to the next id.
				var patientNoteAssessment = patientNoteTypes.FirstOrDefault(x => x.Id == patientNote);
				if (patientNoteAssessment == null)
				{
					var error = new OperationError(nameof(ProgressNoteDto), $"Unable to find patient patientNotes {patientNote}.");
					errors.Add(error);
					return errors;
				}
				if (patientNoteAssessment.AssessmentTypeType != AssessmentType.Type.Patient)
				{
					var error = new OperationError(nameof(ProgressNoteDto), $"Invalid patientNotes assessmentType type.");
					errors.Add(error);
				}
			}

			return errors;
		}
	}
}
