using Silhouette.Api.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using System;

namespace Silhouette.Api.Order
{
	/// <summary>
	/// Encounter reads and creation from the API.
	/// </summary>
	public partial class EncounterService
	{
		public IOperationResult<EncounterDto> Get(Guid id)
		{
			var encounter = encounterRepository.Get(id);
			if (encounter == null)
			{
				return OperationResult<EncounterDto>.Error(OperationStatus.NotFound);
			}

			if (!authorizationService.HasAccessToResource(ResourceType.Patient, encounter.PatientId))
			{
				return OperationResult<EncounterDto>.Error(OperationStatus.Forbidden, Resources.HttpForbiddenErrorMessage);
			}

			return OperationResult<EncounterDto>.Ok(encounterMapper.ToDto(encounter));
		}

		/// <summary>
		/// The notes are checked against the encounter definition of the version the DTO names
		/// before the encounter is written.
		/// </summary>
		public IOperationResult<EncounterDto> CreateEncounter(EncounterDto encounter)
		{
			if (patientRepository.Get(encounter.PatientId) == null)
			{
				return OperationResult<EncounterDto>.Error(OperationStatus.NotFound, new OperationError(nameof(encounter.PatientId), "No patient matches the provided Id."));
			}

			if (!authorizationService.HasAccessToResource(ResourceType.Patient, encounter.PatientId))
			{
				return OperationResult<EncounterDto>.Error(OperationStatus.Forbidden, Resources.HttpForbiddenErrorMessage);
			}

			var assessmentTypeVersionId = new AssessmentTypeVersionId(DataAccessConstants.EncounterAssessmentTypeId, encounter.DefinitionVersion);
			var (exists, assessmentTypeData) = assessmentTypeDataLoader.TryGet(assessmentTypeVersionId);
			if (!exists)
			{
				return OperationResult<EncounterDto>.Error(OperationStatus.BadRequest, $"Unable to load the encounter definition: {assessmentTypeVersionId}");
			}

			try
			{
				notesValidator.Validate(encounter.Notes, assessmentTypeData.Sets);

				var created = CreateEncounter(encounter.PatientId, encounter.Notes, assessmentTypeData.AssessmentTypeVersion.Id);

				return OperationResult<EncounterDto>.Ok(encounterMapper.ToDto(created));
			}
			catch (ValidationException e)
			{
				return OperationResult<EncounterDto>.Error(OperationStatus.BadRequest, e.Message);
			}
		}
	}
}
