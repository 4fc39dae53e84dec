/*
 * Checks wound-state requests and returns a list of OperationError values. It throws only for null
 * input or when the loaded definition lacks the wound-state attribute type or set. CanCreate and
 * CanUpdate share the per-field checks. Create adds a future-date check against the injected clock
 * and a time zone lookup, while update requires Id. The note checks load the assessment type
 * definition for WoundStateConstants.WoundStateAssessmentTypeId at the DTO's DefinitionVersion.
 * CanDelete works from stored data instead and blocks states that belong to a series or that are
 * the wound's initial state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Note;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using NodaTime;

namespace Silhouette.Api.Wound
{
	public class WoundStateValidator : IWoundStateValidator
	{
		/// <summary>
		/// Lets a date run up to 15 minutes ahead of the server clock: with now at 10:00 UTC, 10:14
		/// passes and 10:16 fails.
		/// </summary>
		private const int TimeDriftToleranceMinutes = 15;

		private readonly IWoundRepository woundRepository;
		private readonly IDateTimeZoneProvider timeZoneProvider;
		private readonly IClock clock;
		private readonly INotesValidator notesValidator;
		private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

		public WoundStateValidator(
			IWoundRepository woundRepository,
			IDateTimeZoneProvider timeZoneProvider,
			IClock clock,
			INotesValidator notesValidator,
			IAssessmentTypeDataLoader assessmentTypeDataLoader)
		{
			this.woundRepository = woundRepository ?? throw new ArgumentNullException("woundRepository");
			this.timeZoneProvider = timeZoneProvider ?? throw new ArgumentNullException("timeZoneProvider");
			this.clock = clock ?? throw new ArgumentNullException("clock");
			this.notesValidator = notesValidator ?? throw new ArgumentNullException("notesValidator");
			this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException("assessmentTypeDataLoader");
		}

		public IReadOnlyList<OperationError> CanCreate(WoundStateDto woundState)
		{
			if (woundState == null)
			{
				throw new ArgumentNullException("woundState");
			}

			var result = new List<OperationError>();

			// The comparison uses Instants, so the offset does not matter: 12:10+02:00 counts as
			// 10:10 UTC.
			if (woundState.Date.ToInstant() > clock.GetCurrentInstant().Plus(Duration.FromMinutes(TimeDriftToleranceMinutes)))
			{
				result.Add(new OperationError("Date", "Date can not be in the future."));
			}

			// Every check runs even after an earlier one fails, so the caller gets all errors at
			// once.
			AddErrorIfNotNull(result, ValidateAssessmentIdIsNotProvided(woundState));
			AddErrorIfNotNull(result, ValidateWoundIdIsProvided(woundState));
			AddErrorIfNotNull(result, ValidateWoundStateNoteExists(woundState));
			AddErrorIfNotNull(result, ValidateWoundStateNotes(woundState));
			AddErrorIfNotNull(result, ValidateTimeZoneId(woundState));

			return result;
		}

		/// <summary>
		/// Called by both note checks, so a single CanCreate or CanUpdate may load the definition
		/// twice.
		/// </summary>
		private AssessmentTypeData GetWoundStateDefinition(WoundStateDto woundState)
		{
			var assessmentTypeVersionId = new AssessmentTypeVersionId(WoundStateConstants.WoundStateAssessmentTypeId, woundState.DefinitionVersion);
			var assessmentTypeData = assessmentTypeDataLoader.Get(assessmentTypeVersionId);
			return assessmentTypeData;
		}

		public IReadOnlyList<OperationError> CanUpdate(WoundStateDto woundState)
		{
			if (woundState == null)
			{
				throw new ArgumentNullException("woundState");
			}

			var result = new List<OperationError>();

			// Unlike CanCreate, this checks neither the date nor the time zone id.
			AddErrorIfNotNull(result, ValidateIdIsProvided(woundState));
			AddErrorIfNotNull(result, ValidateWoundIdIsProvided(woundState));
			AddErrorIfNotNull(result, ValidateAssessmentIdIsNotProvided(woundState));
			AddErrorIfNotNull(result, ValidateWoundStateNoteExists(woundState));
			AddErrorIfNotNull(result, ValidateWoundStateNotes(woundState));

			return result;
		}

		private static OperationError ValidateAssessmentIdIsNotProvided(WoundStateDto woundState)
		{
			if (woundState.AssessmentId != null)
			{
				return new OperationError("AssessmentId", "The assessment Id must not be set.");
			}

			return null;
		}

		private static void AddErrorIfNotNull(IList<OperationError> errors, OperationError error)
		{
			if (error != null)
			{
				errors.Add(error);
			}
		}

		private OperationError ValidateWoundStateNoteExists(WoundStateDto woundState)
		{
			// A definition without the wound-state attribute type is treated as a server fault
			// rather than a validation error, so it throws.
			var attributeType = GetWoundStateDefinition(woundState).GetWoundStateAttributeType();
			if (attributeType == null)
			{
				throw new ApplicationException($"Unable to find wound state attribute type for wound state version {woundState.DefinitionVersion}");
			}

			// Null Notes counts as missing. SingleOrDefault throws InvalidOperationException if
			// two notes share the wound-state attribute type id, so duplicates surface as an
			// exception rather than as an error.
			var note = woundState.Notes?.SingleOrDefault(n => n.AttributeTypeId == attributeType.Id);
			if (note == null || string.IsNullOrEmpty(note.Value.DatabaseValue))
			{
				return new OperationError("woundStateNote", "A wound state must be provided.");
			}

			return null;
		}

		/// <summary>
		/// Reads the stored state, so the result depends on repository data rather than on a DTO.
		/// </summary>
		public IReadOnlyList<OperationError> CanDelete(Guid woundStateId)
		{
			var result = new List<OperationError>();
			var woundState = woundRepository.GetWoundState(woundStateId, true);
			if (woundState.SeriesId != null)
			{
				result.Add(new OperationError("SeriesId", "Cannot delete a wound state that is part of an assessment."));
			}

			// Both checks run, so a state that is in a series and is also the initial one yields
			// two errors.
			var intialWoundState = woundRepository.GetInitialWoundStateForWound(woundState.WoundId);
			if (intialWoundState.Id == woundStateId)
			{
				result.Add(new OperationError("woundStateId", "Cannot delete the initial wound state."));
			}

			return result;
		}

		private static OperationError ValidateWoundIdIsProvided(WoundStateDto woundState)
		{
			if (woundState.WoundId == null || woundState.WoundId == Guid.Empty)
			{
				return new OperationError("WoundId", "Wound id must be set.");
			}

			return null;
		}

		private static OperationError ValidateIdIsProvided(WoundStateDto woundState)
		{
			if (!woundState.Id.HasValue)
			{
				return new OperationError("Id", "Id must be set.");
			}

			return null;
		}

		private OperationError ValidateTimeZoneId(WoundStateDto woundState)
		{
			// Null and empty both fail; any other id must be known to the injected provider, and
			// an unknown id is echoed in the message.
			if (string.IsNullOrEmpty(woundState.TimeZoneId))
			{
				return new OperationError("TimeZoneId", "Time zone id must be set.");
			}
			else if (timeZoneProvider.GetZoneOrNull(woundState.TimeZoneId) == null)
			{
				return new OperationError("TimeZoneId", "Received time zone does not exist (" + woundState.TimeZoneId + ").");
			}

			return null;
		}

		private OperationError ValidateWoundStateNotes(WoundStateDto woundState)
		{
			// With no notes there is nothing to check here; the required wound-state note is
			// enforced by ValidateWoundStateNoteExists.
			if (woundState.Notes == null || !woundState.Notes.Any())
			{
				return null;
			}

			var assessmentTypeData = GetWoundStateDefinition(woundState);
			var attributeSet = assessmentTypeData.GetWoundStateAttributeSet();
			if (attributeSet == null)
			{
				throw new ApplicationException($"Unable to find the wound state attribute set for version {woundState.DefinitionVersion}");
			}

			// The notes validator gets the wound's anatomy id when the wound is found; an unset
			// WoundId or an unknown wound leaves it null.
			var anatomyId = default(Guid?);
			if (woundState.WoundId != null && woundState.WoundId != Guid.Empty)
			{
				var wound = woundRepository.Get(woundState.WoundId.Value, false);
				if (wound != null)
				{
					anatomyId = wound.Row.anatomyFk;
				}
			}

			// The notes validator reports problems by throwing. A ValidationException's message
			// becomes the error text, and any other exception is reduced to a generic message.
			try
			{
				notesValidator.Validate(woundState.Notes, new[] { attributeSet }, anatomyId);
			}
			catch (ValidationException vex)
			{
				return new OperationError("Notes", vex.Message);
			}
			catch
			{
				return new OperationError("Notes", "Validation failed.");
			}

			return null;
		}
	}
}
