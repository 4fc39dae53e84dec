/*
 * Creates, updates, soft-deletes and lists a patient's wounds, and resets a wound's baseline date.
 * Expected failures come back as operation results with a status instead of exceptions. Each write
 * first runs the validator and checks the patient's status through the patient repository before
 * it calls the wound repository. Create inserts the wound and its first wound state, made through
 * the wound state service, inside one database transaction and audit scope. That transaction is
 * committed only when the state result is accepted. DeleteWound runs the repository delete inside
 * a transaction and audit scope too, and passes on the scope's audit action id.
 */
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using NodaTime;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Silhouette.DataAccess;

namespace Silhouette.Api.Wound
{
	public class WoundService : IWoundService
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(WoundService));
		private readonly IDateTimeZoneProvider timeZoneProvider;
		private readonly IWoundMapper woundMapper;
		private readonly IAuditService auditService;
		private readonly IPatientRepository patientRepository;
		private readonly IWoundRepository woundRepository;
		private readonly IWoundStateService woundStateService;
		private readonly IWoundValidator woundValidator;

		public WoundService(IWoundValidator woundValidator, IPatientRepository patientRepository, IWoundRepository woundRepository, IWoundStateService woundStateService, IDateTimeZoneProvider timeZoneProvider,  IWoundMapper woundMapper,IAuditService auditService)
		{
			this.woundValidator = woundValidator ?? throw new ArgumentNullException(nameof(woundValidator));
			this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
			this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
			this.woundStateService = woundStateService ?? throw new ArgumentNullException(nameof(woundStateService));
			this.timeZoneProvider = timeZoneProvider ?? throw new ArgumentNullException(nameof(timeZoneProvider));
			this.woundMapper = woundMapper ?? throw new ArgumentNullException(nameof(woundMapper));
			this.auditService = auditService ?? throw new ArgumentNullException(nameof(auditService));
		}

		public IOperationResult<WoundDto> Create(WoundCreateDto woundCreateDto)
		{
			// A request that repeats an id already stored returns the stored wound as success. A
			// retried create therefore never makes a second wound with the same id.
			if (woundCreateDto.Id != null)
			{
				var existingWound = woundRepository.Get(woundCreateDto.Id.Value, true);
				if (existingWound != null)
				{
					Log.Warn($"Wound '{woundCreateDto.Id}' already exists and will not be created again.");
					return OperationResult<WoundDto>.Ok(woundMapper.Map(existingWound));
				}
			}

			var errors = woundValidator.CanCreate(woundCreateDto);
			if (errors.Any())
			{
				return OperationResult<WoundDto>.Error(OperationStatus.ValidationError, errors.ToArray());
			}

			// The patient's status is read before any transaction opens. A missing patient stops
			// the request, while a deleted or merged patient is handled further down.
			var patientStatus = patientRepository.GetObjectStatus(woundCreateDto.PatientId);
			if (patientStatus.DomainObjectStatus == DomainObjectStatus.NotExists)
			{
				return OperationResult<WoundDto>.Error(OperationStatus.ValidationError, new OperationError("PatientId", "Patient does not exist"));
			}

			// The state is required because it supplies the assessed date of the new wound and
			// becomes the wound's first state.
			if (woundCreateDto.WoundState == null)
			{
				return OperationResult<WoundDto>.Error(OperationStatus.ValidationError, new OperationError(nameof(woundCreateDto.WoundState), "A wound creation must indicate the wound state"));
			}

			var dateAssessed = DateHelper.FromApi(timeZoneProvider, woundCreateDto.WoundState.Date, woundCreateDto.WoundState.TimeZoneId);

			var isPatientDeleted = patientStatus.DomainObjectStatus == DomainObjectStatus.Deleted;
			var woundPatientId = woundCreateDto.PatientId;

			// For a merged patient the wound goes to the merge target. Deletion is checked again
			// on that target, since the first status only describes the source. For example, if
			// patient A was merged into patient B and B is deleted, the wound is created under B
			// and isPatientDeleted is true.
			if (patientStatus.DomainObjectStatus == DomainObjectStatus.Merged)
			{
				woundPatientId = patientStatus.TargetObjectId!.Value;
				isPatientDeleted = patientRepository.GetObjectStatus(patientStatus.TargetObjectId.Value).DomainObjectStatus == DomainObjectStatus.Deleted;
				Log.Warn($"Patient '{woundCreateDto.PatientId}' has been merged into patient '{patientStatus.TargetObjectId}'. Adding the wound to patient '{patientStatus.TargetObjectId.Value}'");
			}

			Silhouette.DataAccess.Domain.Wound wound;
			using (var ts = new DatabaseTransaction(IsolationLevel.ReadCommitted))
			{
				// The same id is used for the audit ObjectId and the repository insert, so the
				// audit entry and the wound refer to one record.
				var woundId = woundCreateDto.Id ?? Guid.NewGuid();
				using (auditService.BeginAuditScope(new AuditActionDetails { Action = AuditAction.WoundAddState, ObjectId = woundId, AuditActionUnit = AuditActionUnit.ForPatient(woundPatientId) }))
				{
					wound = woundRepository.Create(woundPatientId, woundCreateDto.AnatomyId, woundCreateDto.AuxText, dateAssessed, woundId);
					// The state must carry the new wound's id before it is created, which is why
					// the wound is inserted first.
					woundCreateDto.WoundState.WoundId = wound.Id;
					var woundStateResult = woundStateService.CreateWoundStateForNewWound(woundCreateDto.WoundState);
					// The && binds tighter than the ||. The commit happens when the state
					// succeeded, or when the patient is deleted and the state service answered
					// Conflict. In that second case the wound is removed again below.
					if (woundStateResult.Success || isPatientDeleted && woundStateResult.Status == OperationStatus.Conflict)
					{
						ts.Commit();
					}
					else
					{
						// Returning here leaves the transaction uncommitted. Field errors are
						// reported as ValidationError, and otherwise the state service's own
						// status and message are passed through.
						return woundStateResult.Errors?.Any() == true
							? OperationResult<WoundDto>.Error(OperationStatus.ValidationError, woundStateResult.Errors.ToArray())
							: OperationResult<WoundDto>.Error(woundStateResult.Status, woundStateResult.Message);
					}
				}
			}

			// This runs after the commit and outside the transaction. The wound just stored for a
			// deleted patient is deleted with its states, and the caller gets a Conflict with no
			// data.
			if (isPatientDeleted)
			{
				woundRepository.DeleteWoundAndStates(wound.Id);
				return OperationResult<WoundDto>.Conflict(default, new OperationError(string.Empty, "The patient the wound belongs to has been deleted. Please refresh."));
			}

			return OperationResult<WoundDto>.Ok(woundMapper.Map(wound));
		}

		public IOperationResult<WoundDto> Update(WoundCreateDto woundCreateDto)
		{
			// The checks run in this order: validation, wound existence, patient existence,
			// deleted wound or patient, merged patient, then no state in the request. Unlike
			// Create, a merged patient is a conflict here and the wound is not moved.
			var errors = woundValidator.CanUpdate(woundCreateDto);
			if (errors.Any())
			{
				return OperationResult<WoundDto>.Error(OperationStatus.ValidationError, errors.ToArray());
			}

			var wound = woundRepository.Get(woundCreateDto.Id!.Value, true);
			if (wound == null)
			{
				return OperationResult<WoundDto>.Error(OperationStatus.NotFound, $"Unable to find a wound with the Id {woundCreateDto.Id}");
			}

			var patientStatus = patientRepository.GetObjectStatus(woundCreateDto.PatientId).DomainObjectStatus;
			if (patientStatus == DomainObjectStatus.NotExists)
			{
				return OperationResult<WoundDto>.Error(OperationStatus.ValidationError, new OperationError("PatientId", "Patient does not exist"));
			}

			if (wound.IsDeleted || patientStatus == DomainObjectStatus.Deleted)
			{
				return OperationResult<WoundDto>.Conflict(default, new OperationError(string.Empty, "The associated patient or wound has been deleted. Please refresh."));
			}

			if (patientStatus == DomainObjectStatus.Merged)
			{
				return OperationResult<WoundDto>.Conflict(default, new OperationError(string.Empty, "The associated patient has been merged into another patient. Please refresh."));
			}

			// An update may only change anatomy and aux text. States have their own endpoints.
			if (woundCreateDto.WoundState != null)
			{
				return OperationResult<WoundDto>.Error(OperationStatus.ValidationError, new OperationError(nameof(woundCreateDto.WoundState), "A wound update must not change the wound state"));
			}

			// The repository returns the updated wound, so it is not read a second time.
			var updatedWound = woundRepository.Update(woundCreateDto.Id.Value, woundCreateDto.AnatomyId, woundCreateDto.AuxText);
			var result = woundMapper.Map(updatedWound);
			return OperationResult<WoundDto>.Ok(result);
		}

		/// <summary>
		/// Deleting a wound that is already deleted returns Ok, so a repeated delete succeeds. An
		/// unknown id returns NotFound.
		/// </summary>
		public async Task<IOperationResult> DeleteWound(Guid woundId, string? reason)
		{
			var wound = woundRepository.Get(woundId, true);
			if (wound == null)
			{
				return OperationResult.Error(OperationStatus.NotFound, new OperationError("woundId", "Unknown wound id"));
			}

			if (wound.IsDeleted)
			{
				Log.Warn($"Wound '{wound}' is already deleted - returning OK.");
				return OperationResult.Ok();
			}

			using (DatabaseTransaction transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
			{
				using (auditService.BeginAuditScope(new AuditActionDetails
				{
					Action = AuditAction.WoundStateDelete,
					ObjectId = woundId,
					AuditActionUnit = AuditActionUnit.ForPatient(wound.PatientId),
					Description = reason?.Trim()
				}))
				{
					// AuditContext.Current is read inside the audit scope, so this call must stay
					// within the using block to get the action id of this deletion.
					await woundRepository.Delete(woundId, AuditContext.Current.AuditAction.AuditLogActionId);
					transaction.Commit();
				}
			}

			Log.InfoFormat($"Wound deleted '{woundId}'.");

			return OperationResult.Ok();
		}

		public IOperationResult<List<WoundDto>> GetWoundsForPatient(Guid patientId)
		{
			// An existing patient with no wounds gets Ok with an empty list, while an unknown
			// patient gets NotFound.
			var patient = patientRepository.Get(patientId, false);
			if (patient == null)
			{
				return OperationResult<List<WoundDto>>.Error(OperationStatus.NotFound, new OperationError("patientId", "Patient with supplied identifier does not exist"));
			}

			var wounds = woundRepository.GetByPatient(patientId);
			var dtos = wounds.Select(woundMapper.Map).ToList();

			return OperationResult<List<WoundDto>>.Ok(dtos);
		}

		public IOperationResult<WoundDto> UpdateBaselineDate(Guid woundId, BaselineDateChangeDto newBaselineDate)
		{
			var existingWound = woundRepository.Get(woundId, false);
			if (existingWound == null)
			{
				return OperationResult<WoundDto>.Error(OperationStatus.NotFound, new OperationError("woundId", "Unknown wound id."));
			}

			// The zone is resolved from the Tzdb provider directly, not from the injected provider
			// that Create uses. An unknown zone id is a validation error.
			var timeZone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(newBaselineDate.TimeZoneId);
			if (timeZone == null)
			{
				return OperationResult<WoundDto>.Error(OperationStatus.ValidationError, new OperationError(nameof(BaselineDateChangeDto.TimeZoneId), "'" + newBaselineDate.TimeZoneId + "' is not a valid time zone."));
			}

			var date = newBaselineDate.Date.InZone(timeZone);
			// Sub-second precision is dropped so that the stored value and the comparison below
			// work in whole seconds. For example, 10:15:30.250 becomes 10:15:30.
			date = date.PlusNanoseconds(-date.NanosecondOfSecond);

			// When the date is unchanged, no write is made and the current wound is returned.
			if (existingWound.BaselineDate.Equals(date))
			{
				// Nothing to update.
				return OperationResult<WoundDto>.Ok(woundMapper.Map(existingWound));
			}

			woundRepository.UpdateBaselineDate(woundId, date);
			// The wound is read again after the update so that the result shows the stored
			// baseline date.
			var wound = woundRepository.Get(woundId, false);

			var result = woundMapper.Map(wound);
			return OperationResult<WoundDto>.Ok(result);
		}
	}
}
