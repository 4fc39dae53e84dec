/*
 * Creates encounters and keeps their note attributes in step with the database, using the
 * attribute definitions of a given assessment type version. CreateEncounter requires a note that
 * carries the encounter domain id and stores that id on the new encounter row. Inside the same
 * database transaction, it then passes the notes to SaveEncounterNotes. SaveEncounterNotes
 * compares each incoming note with the attributes already stored for the encounter and creates,
 * updates or deletes at most one row per note. It skips the domain id note and any note whose
 * attribute type is unknown.
 */
using Silhouette.Api.Authorization;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;
using System;
using System.Linq;
using log4net;
using Silhouette.Api.Note;
using static Silhouette.DataAccess.DataAccessConstants;

namespace Silhouette.Api.Order
{
	public partial class EncounterService : IEncounterService
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(EncounterService));
		private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
		private readonly INotesValidator notesValidator;
		private readonly IEncounterRepository encounterRepository;
		private readonly IPatientRepository patientRepository;
		private readonly IEncounterMapper encounterMapper;
		private readonly IAuthorizationService authorizationService;
		private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

		public EncounterService(
			IAssessmentTypeDataLoader assessmentTypeDataLoader,
			INotesValidator notesValidator,
			IEncounterRepository encounterRepository,
			IPatientRepository patientRepository,
			IEncounterMapper encounterMapper,
			IAuthorizationService authorizationService,
			IClaimsPrincipalProvider claimsPrincipalProvider)
		{
			this.assessmentTypeDataLoader = assessmentTypeDataLoader ??
				throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
			this.notesValidator = notesValidator ?? throw new ArgumentNullException(nameof(notesValidator));
			this.encounterRepository = encounterRepository ?? throw new ArgumentNullException(nameof(encounterRepository));
			this.encounterMapper = encounterMapper ?? throw new ArgumentNullException(nameof(encounterMapper));
			this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
			this.claimsPrincipalProvider = claimsPrincipalProvider;
			this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
		}

		/// <summary>
		/// Throws ValidationException when the version defines no domain id attribute type or when
		/// no note gives it a non-blank value. Both cases use the same message.
		/// </summary>
		private Encounter CreateEncounter(Guid patientId, NoteDto[] notes, Guid assessmentTypeVersionId)
		{
			var assessmentTypeData = assessmentTypeDataLoader.Get(assessmentTypeVersionId);

			if (!assessmentTypeData.TryGetAttributeTypeByAttributeTypeKey(EncounterDomainIdAttributeTypeKey,
					out var encounterIdAttributeType))
			{
				throw new ValidationException("An encounter domain id is required.");
			}

			// Only the first note with the domain id attribute type counts. A missing note, or one
			// with a null Value, yields null, which the blank check below rejects.
			var encounterDomainId = notes
				.FirstOrDefault(note => note.AttributeTypeId == encounterIdAttributeType.Id)
				?.Value?.DatabaseValue;

			if (string.IsNullOrWhiteSpace(encounterDomainId))
			{
				throw new ValidationException("An encounter domain id is required.");
			}

			// Commit is reached only after both the encounter row and all its notes have been
			// written, so an exception from either step skips the commit.
			using (var transaction = new DatabaseTransaction())
			{
				var encounter = encounterRepository.Create(patientId, assessmentTypeVersionId, encounterDomainId);

				SaveEncounterNotes(encounter.Id, notes, assessmentTypeVersionId);

				transaction.Commit();

				return encounter;
			}
		}

		/// <summary>
		/// Only notes present in the array are processed; stored attributes with no matching
		/// incoming note are left unchanged.
		/// </summary>
		public void SaveEncounterNotes(Guid encounterId, NoteDto[] encounterNotes, Guid assessmentTypeVersionId)
		{
			var assessmentTypeData = assessmentTypeDataLoader.Get(assessmentTypeVersionId);
			var encounterAttributes = encounterRepository.GetAttributes(encounterId);

			foreach (var note in encounterNotes)
			{
				if (!assessmentTypeData.TryGetAttributeType(note.AttributeTypeId, out var attributeType))
				{
					Log.Debug($"Encounter attribute type Id '{note.AttributeTypeId}' is unknown or the note field has been deleted. The note will be ignored.");
					continue;
				}

				var isEncounterDomainAttribute = attributeType.AttributeTypeKey == EncounterDomainIdAttributeTypeKey;

				// The domain id is already stored on the encounter row by Create, so it is never
				// written as an attribute.
				if (isEncounterDomainAttribute)
				{
					continue;
				}

				// Values are trimmed before both writing and comparing. For example, an incoming
				// "A " against a stored "A" counts as unchanged, so no update is made.
				var noteValue = note.Value.DatabaseValue.Trim();
				var hasValue = note.Value.HasValue;
				var databasePageNote = encounterAttributes.FirstOrDefault(attribute => attribute.attributeTypeFk == note.AttributeTypeId);

				// At most one branch applies. If there is no row and no value, nothing happens,
				// and the same is true if the row exists and its value already equals the trimmed
				// value.
				var createNote = databasePageNote == null && hasValue;
				var updateNote = databasePageNote != null && hasValue && databasePageNote.Value != noteValue;
				var deleteNote = databasePageNote != null && !hasValue;

				if (createNote)
				{
					encounterRepository.CreateAttribute(encounterId, attributeType.Id, noteValue);
				}
				else if (updateNote)
				{
					encounterRepository.UpdateAttribute(databasePageNote.Id, noteValue);
				}
				else if (deleteNote)
				{
					encounterRepository.DeleteAttribute(databasePageNote.Id);
				}
			}
		}
	}
}
