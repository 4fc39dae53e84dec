/*
 * Builds lists of OperationError that decide whether a unit may be created, updated or deleted; an
 * empty list means the operation may go ahead. Create and update first reject a null DTO, then
 * return any errors from TryValidateObject on their own, then apply the name rules and a
 * duplicate-name lookup. In most cases they stop at the first failure. Delete instead gathers
 * every dependent-data error, so the caller sees all the reasons at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin
{
    public sealed class UnitValidator : BaseValidator, IUnitValidator
    {
        /// <summary>
        /// Update compares this limit with the trimmed name, while create compares it with the name
        /// as received.
        /// </summary>
        public const int MaxNameLength = 128;

        private readonly IPatientRepository patientRepository;
        private readonly IRoleRepository roleRepository;
        private readonly IAssessmentActionRepository assessmentActionRepository;
        private readonly IUnitRepository unitRepository;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IProgressNoteRepository progressNoteRepository;

        public UnitValidator(
            IUnitRepository unitRepository,
            IPatientRepository patientRepository,
            IRoleRepository roleRepository,
            IAssessmentActionRepository assessmentActionRepository, 
            IAssessmentRepository assessmentRepository,
            IProgressNoteRepository progressNoteRepository)
        {
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.roleRepository = roleRepository ?? throw new ArgumentNullException(nameof(roleRepository));
            this.assessmentActionRepository = assessmentActionRepository ?? throw new ArgumentNullException(nameof(assessmentActionRepository));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.progressNoteRepository = progressNoteRepository ?? throw new ArgumentNullException(nameof(progressNoteRepository));
        }

        public IReadOnlyList<OperationError> CanUpdate(UnitDto unitDto)
        {
            var errors = new List<OperationError>();

            if (unitDto == null)
            {
                // A fresh single-item list is returned, and the shared errors list is left unused.
                return new List<OperationError> { new OperationError(nameof(unitDto), "A Unit is required.") };
            }

            // Errors from the base class's object validation are returned alone, without the
            // checks below.
            var dtoErrors = TryValidateObject(unitDto);
            if (dtoErrors.Any())
            {
                return dtoErrors;
            }

            // Guid.Empty counts as a missing Id, the same as null.
            if (!unitDto.Id.HasValue || unitDto.Id.Value == Guid.Empty)
            {
                errors.Add(new OperationError(nameof(unitDto.Id), "A Unit Id is required."));
                return errors;
            }

            var originalUnit = unitRepository.Get(unitDto.Id.Value, false);
            if (originalUnit == null)
            {
                // A missing unit is reported as a validation error on Id.
                errors.Add(new OperationError(nameof(unitDto.Id), "The Unit Id is invalid."));
                return errors;
            }

            if (string.IsNullOrWhiteSpace(unitDto.Name))
            {
                errors.Add(new OperationError(nameof(unitDto.Name), "The Unit name is required."));
                return errors;
            }

            var name = unitDto.Name.Trim();

            if (name.Length > MaxNameLength)
            {
                errors.Add(new OperationError(nameof(unitDto.Name), "The Unit name is too long."));
                return errors;
            }

            // string.Equals here is an ordinal, case-sensitive comparison. For a name that still
            // matches the stored one after trimming, no duplicate lookup is made.
            if (!string.Equals(name, originalUnit.Row.name))
            {
                var candidate = unitRepository.Get(name);
                // If the lookup finds this same unit, no error is raised. For example, renaming
                // "ward a" to "Ward A" only fails when a different unit carries that name.
                if (candidate != null && candidate.Id != originalUnit.Id)
                {
                    errors.Add(new OperationError(nameof(unitDto.Name), "The Unit name has already been used."));
                }
            }

            return errors;
        }

        public IReadOnlyList<OperationError> CanDelete(Guid id)
        {
            var errors = new List<OperationError>();

            var unit = unitRepository.Get(id, false);
            if (unit == null)
            {
                errors.Add(new OperationError(nameof(id), "The Unit Id is invalid."));
                return errors;
            }

            // With a count of 1, deleting would leave no units, so the request stops here.
            var unitCount = unitRepository.Count();
            if (unitCount == 1)
            {
                errors.Add(new OperationError(nameof(id), "Unable to delete the last Unit in the system."));
                return errors;
            }

            // From here on, the checks do not return early: patients, assessments, progress notes
            // and assessment actions each add their own error.
            var patientsExistForThisUnit = patientRepository.ExistsInUnit(id);
            if (patientsExistForThisUnit)
            {
                errors.Add(new OperationError(nameof(id), "Unable to delete the Unit because it has Patients associated with it."));
            }

            var assessmentsExistForThisUnit = assessmentRepository.ExistsInUnit(id);
            if (assessmentsExistForThisUnit)
            {
                errors.Add(new OperationError(nameof(id), "Unable to delete the Unit because it has Assessments associated with it."));
            }

            var notesExistForThisUnit = progressNoteRepository.ExistsInUnit(id);
            if (notesExistForThisUnit)
            {
                errors.Add(new OperationError(nameof(id), "Unable to delete the Unit because it has Progress Notes associated with it."));
            }

            var actionsSharingThisUnit = this.assessmentActionRepository.GetByUnit(id);

            // A null result from the action repository is treated the same as no actions.
            if (actionsSharingThisUnit != null && actionsSharingThisUnit.Any())
            {
                errors.Add(new OperationError(nameof(id), "Unable to delete the Unit because it has Assessment Actions associated with it."));
            }

            return errors;
        }

        public IReadOnlyList<OperationError> CanCreate(UnitDto unitDto)
        {
            var errors = new List<OperationError>();

            if (unitDto == null)
            {
                return new List<OperationError> { new OperationError(nameof(unitDto), "A Unit is required.") };
            }

            var dtoErrors = TryValidateObject(unitDto);
            if (dtoErrors.Any())
            {
                return dtoErrors;
            }

            if (string.IsNullOrWhiteSpace(unitDto.Name))
            {
                errors.Add(new OperationError(nameof(unitDto.Name), "The Unit name is required."));
                return errors;
            }

            // The length is measured before trimming, so surrounding spaces count toward the
            // 128-character limit.
            if (unitDto.Name.Length > MaxNameLength)
            {
                errors.Add(new OperationError(nameof(unitDto.Name), "The Unit name is too long."));
                return errors;
            }

            // The name is trimmed for the lookup, so " Ward A " is checked as "Ward A".
            var name = unitDto.Name.Trim();
            var duplicateNamedUnit = this.unitRepository.Get(name);

            if (duplicateNamedUnit != null)
            {
                errors.Add(new OperationError(nameof(unitDto.Name), "The Unit name has already been used."));
                return errors;
            }

            return errors;
        }
    }
}
