/*
 * Checks wound create and update requests and returns every problem found as an OperationError; a
 * null request yields a single error and stops. Update first requires an Id. Both then run
 * ValidateWoundData, which checks the patient id, the optional initial state's date, the anatomy
 * id against the repository, and the length of AuxText.
 */
namespace Silhouette.Api.Wound
{
	using System;
	using System.Collections.Generic;

	using NodaTime;

	using Silhouette.Api.Wound.Dto;
	using Silhouette.Common.OperationHandling;
	using Silhouette.DataAccess.Repositories;

	public class WoundValidator : IWoundValidator
	{
		private readonly IAnatomyRepository anatomyRepository;
		private readonly IClock clock;

		public WoundValidator(IClock clock, IAnatomyRepository anatomyRepository)
		{
			this.anatomyRepository = anatomyRepository ?? throw new ArgumentNullException("anatomyRepository");
			this.clock = clock ?? throw new ArgumentNullException("clock");
		}

		public IReadOnlyList<OperationError> CanCreate(WoundCreateDto woundCreateDto)
		{
			var operationErrors = new List<OperationError>();

			if (woundCreateDto == null)
			{
				operationErrors.Add(new OperationError("woundCreateDto", "A wound is required."));

				return operationErrors;
			}

			operationErrors.AddRange(this.ValidateWoundData(woundCreateDto));

			return operationErrors;
		}

		public IReadOnlyList<OperationError> CanUpdate(WoundCreateDto woundCreateDto)
		{
			var operationErrors = new List<OperationError>();

			if (woundCreateDto == null)
			{
				operationErrors.Add(new OperationError("woundCreateDto", "A wound is required."));

				return operationErrors;
			}

			// Both a missing Id and Guid.Empty fail here, but an Id error does not stop the data
			// checks that follow.
			if (!woundCreateDto.Id.HasValue || woundCreateDto.Id.Value.Equals(Guid.Empty))
			{
				operationErrors.Add(new OperationError("Id", "An Id is required to update a wound"));
			}

			operationErrors.AddRange(this.ValidateWoundData(woundCreateDto));

			return operationErrors;
		}

		private IReadOnlyList<OperationError> ValidateWoundData(WoundCreateDto wound)
		{
			var operationErrors = new List<OperationError>();

			if (wound.PatientId.Equals(Guid.Empty))
			{
				operationErrors.Add(new OperationError("PatientId", "Patient id is required"));
			}

			// The accepted range is inclusive at both ends, from 1800-01-01 UTC to one day after
			// the server's current instant: at 09:00 UTC, anything up to 09:00 UTC the next day
			// passes. A null WoundState skips this check.
			Instant minimumDate = Instant.FromUtc(1800, 01, 01, 0, 0);
			Instant maximumDate = clock.GetCurrentInstant().Plus(Duration.FromDays(1));
			if (wound.WoundState != null && (wound.WoundState.Date.ToInstant() < minimumDate || wound.WoundState.Date.ToInstant() > maximumDate))
			{
				operationErrors.Add(new OperationError("Date", "Invalid date"));
			}

			if (wound.AnatomyId.Equals(Guid.Empty))
			{
				operationErrors.Add(new OperationError("AnatomyId", "Anatomical Site is required"));
			}
			else
			{
				// The lookup runs only for a non-empty id, so an empty id gives one error rather
				// than a second not-found error as well.
				var anatomyDomainObject = this.anatomyRepository.Get(wound.AnatomyId);
				if (anatomyDomainObject == null)
				{
					operationErrors.Add(new OperationError("AnatomyId", "Anatomical site does not exist"));
				}
			}

			// The limit is on string.Length in UTF-16 code units; null or empty text is accepted.
			if (!string.IsNullOrEmpty(wound.AuxText) && wound.AuxText.Length > 255)
			{
				operationErrors.Add(new OperationError("AuxText", "Aux Text must have at most 255 characters"));
			}

			return operationErrors;
		}
	}
}
