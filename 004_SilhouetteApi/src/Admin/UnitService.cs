/*
 * Handles administration of units: single and list reads, counts, creation, update and deletion,
 * each returned as an OperationResult rather than thrown. Every write is checked by IUnitValidator
 * first. Only if that passes does it go to the unit repository, and only then are the cached
 * definitions for the patient-details assessment type removed. Results are turned into UnitDto
 * through UnitMapper. Map adds an in-use flag, which costs up to three existence queries per unit.
 * MapWithoutCheckingDataExists leaves that flag null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Admin
{
    public class UnitService : IUnitService
    {
        private readonly IUnitValidator unitValidator;
        private readonly IUnitRepository unitRepository;
        private readonly IPatientRepository patientRepository;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IProgressNoteRepository progressNoteRepository;

        public UnitService(
            IUnitValidator unitValidator,
            IUnitRepository unitRepository,
            IPatientRepository patientRepository,
            IClaimsPrincipalProvider claimsPrincipalProvider,
            IAssessmentTypeDataLoader assessmentTypeDataLoader,
            IAssessmentRepository assessmentRepository,
            IProgressNoteRepository progressNoteRepository)
        {
            // Each dependency is checked when the service is built, so a missing registration
            // fails here rather than on the first request.
            this.unitValidator = unitValidator ?? throw new ArgumentNullException(nameof(unitValidator));
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.progressNoteRepository = progressNoteRepository ?? throw new ArgumentNullException(nameof(progressNoteRepository));
        }

        public IOperationResult<UnitDto> Get(Guid id)
        {
            var unit = this.unitRepository.Get(id, false);

            if (unit == null)
            {
                // A missing unit becomes an EntityNotFound status instead of an exception, so
                // callers branch on the result.
                return OperationResult<UnitDto>.Error(OperationStatus.EntityNotFound);
            }

            var unitDto = this.Map(unit);

            return OperationResult<UnitDto>.Ok(unitDto);
        }

        /// <summary>
        /// All active units with whether each is in use, or only the units the current user can
        /// see clinically.
        /// </summary>
        public IOperationResult<IReadOnlyList<UnitDto>> Get(UnitListFilter filter)
        {
            // Only ClinicallyVisible takes this path; any other filter value falls through to the
            // full list below.
            if (filter == UnitListFilter.ClinicallyVisible)
            {
                var user = this.claimsPrincipalProvider.CurrentClaimsPrincipal.GetUserInfo();
                var visible = this.unitRepository.GetClinicallyVisibleToUser(user);
                // The in-use flag is left null here, which skips the per-unit existence queries
                // for this list.
                return OperationResult<IReadOnlyList<UnitDto>>.Ok(visible.Select(this.MapWithoutCheckingDataExists).ToList());
            }

            var units = this.unitRepository.GetAll();
            // Each unit is mapped with Map, so a list of N units can issue up to 3N existence
            // queries.
            return OperationResult<IReadOnlyList<UnitDto>>.Ok(units.Select(this.Map).ToList());
        }

        public IOperationResult<int> Count()
        {
            var count = this.unitRepository.Count();

            return OperationResult<int>.Ok(count);
        }

        public IOperationResult<UnitDto> Create(UnitDto unitDto)
        {
            // A null DTO is not checked here; CanCreate returns an error for it, so the method
            // returns BadRequest before Name is read.
            var validationErrors = this.unitValidator.CanCreate(unitDto);

            if (validationErrors.Any())
            {
                return OperationResult<UnitDto>.Error(OperationStatus.BadRequest, validationErrors.ToArray());
            }

            var unit = this.unitRepository.Create(
                unitDto.Name,
                unitDto.Address,
                unitDto.ShowOrders);

            var created = this.Map(unit);

            // This runs only after the repository write returns, so later loads of that type's
            // definitions do not reuse a copy cached before the change.
            this.assessmentTypeDataLoader.RemoveCachedDefinitions(PatientDetailsIds.DetailsAssessmentTypeId);

            return OperationResult<UnitDto>.Ok(created);
        }

        public IOperationResult<UnitDto> Update(UnitDto unitDto)
        {
            if (unitDto == null)
            {
                return OperationResult<UnitDto>.Error(OperationStatus.BadRequest, new OperationError(nameof(unitDto), "Please provided a Unit to update."));
            }

            // These two checks run before the lookup so that Id.Value below cannot throw.
            if (unitDto.Id == null)
            {
                return OperationResult<UnitDto>.Error(OperationStatus.BadRequest, new OperationError(nameof(UnitDto.Id), "An Id must be provided to update a Unit."));
            }

            // Checking existence here gives EntityNotFound; CanUpdate checks again but would
            // report a missing unit as BadRequest.
            var unit = this.unitRepository.Get(unitDto.Id.Value, false);

            if (unit == null)
            {
                return OperationResult<UnitDto>.Error(OperationStatus.EntityNotFound);
            }

            var validationErrors = this.unitValidator.CanUpdate(unitDto);
            if (validationErrors.Any())
            {
                return OperationResult<UnitDto>.Error(OperationStatus.BadRequest, validationErrors.ToArray());
            }

            // The argument order here is name, ShowOrders, Address, which differs from Create's
            // name, Address, ShowOrders.
            var updated = this.unitRepository.Update(
                unitDto.Id.Value,
                unitDto.Name,
                unitDto.ShowOrders,
                unitDto.Address);

            var result = this.Map(updated);

            this.assessmentTypeDataLoader.RemoveCachedDefinitions(PatientDetailsIds.DetailsAssessmentTypeId);

            return OperationResult<UnitDto>.Ok(result);
        }

        public IOperationResult Delete(Guid id)
        {
            var unit = this.unitRepository.Get(id, false);

            if (unit == null)
            {
                return OperationResult.Error(OperationStatus.EntityNotFound);
            }

            // CanDelete reloads the unit and adds the last-unit and dependent-data checks; any
            // error there stops the delete.
            var validationErrors = this.unitValidator.CanDelete(unit.Id);
            if (validationErrors.Any())
            {
                return OperationResult.Error(OperationStatus.BadRequest, validationErrors.ToArray());
            }

            this.unitRepository.Delete(id);
            this.assessmentTypeDataLoader.RemoveCachedDefinitions(PatientDetailsIds.DetailsAssessmentTypeId);

            return OperationResult.Ok();
        }

        private UnitDto MapWithoutCheckingDataExists(Unit unit)
        {
            return UnitMapper.Map(unit, null);
        }

        private UnitDto Map(Unit unit)
        {
            return UnitMapper.Map(unit, IsUnitUsed(unit.Id));
        }

        private bool IsUnitUsed(Guid unitId)
        {
            // The || short-circuits in the order patients, assessments, progress notes, so the
            // first true result skips the remaining queries.
            return patientRepository.ExistsInUnit(unitId) || assessmentRepository.ExistsInUnit(unitId) ||
                   progressNoteRepository.ExistsInUnit(unitId);
        }

    }
}
