/*
 * Reads and writes patient shortlist criteria and patient pins, returning each outcome as an
 * operation result. A user's applied criteria are their own saved set if one exists, and otherwise
 * the default set. Both save paths call ValidateCriteria first and reach the repository only when
 * it returns null. The saved entity is then mapped to the DTO, and for a user's criteria the unit
 * ids are read back from the repository's unit filters. Deletion catches and logs exceptions,
 * while the other methods let repository exceptions propagate.
 */
using System;
using System.Linq;
using AutoMapper;
using log4net;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin.PatientShortlistCriteria
{
    public class PatientShortlistCriteriaService : IPatientShortlistCriteriaService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PatientShortlistCriteriaService));

        private readonly IPatientShortlistCriteriaRepository patientShortlistCriteriaRepository;
        private readonly IStaffUserRepository staffUserRepository;
        private readonly IMapper mapper;

        public PatientShortlistCriteriaService(IPatientShortlistCriteriaRepository patientShortlistCriteriaRepository, IStaffUserRepository staffUserRepository, IMapper mapper)
        {
            this.patientShortlistCriteriaRepository = patientShortlistCriteriaRepository ?? throw new ArgumentNullException(nameof(patientShortlistCriteriaRepository));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        /// <summary>
        /// Returns NotFound when the staff user does not exist. Otherwise it falls back to the
        /// defaults whenever the user has no saved criteria, so the result can still be NotFound if
        /// no defaults exist either.
        /// </summary>
        public IOperationResult<PatientShortlistCriteriaDto> GetAppliedShortlistCriteria(Guid userId)
        {
            var staff = staffUserRepository.Get(userId, false);
            if (staff == null)
            {
                return OperationResult<PatientShortlistCriteriaDto>.Error(OperationStatus.NotFound, "User not found.");
            }

            var userCriteria = GetUserShortlistCriteria(userId);
            // GetUserShortlistCriteria reports "nothing saved" as a success with a null result, so
            // the null check, not Success, is what triggers the fallback.
            if (userCriteria.Success && userCriteria.Result != null)
            {
                return userCriteria;
            }

            return GetDefaultShortlistCriteria();
        }

        public IOperationResult<PatientShortlistCriteriaDto> GetDefaultShortlistCriteria()
        {
            var criteria = patientShortlistCriteriaRepository.GetDefaultCriteria();
            if (criteria == null)
            {
                return OperationResult<PatientShortlistCriteriaDto>.Error(OperationStatus.NotFound, "No default patient criteria found.");
            }

            return OperationResult<PatientShortlistCriteriaDto>.Ok(mapper.Map<PatientShortlistCriteriaDto>(criteria));
        }

        public IOperationResult<PatientShortlistCriteriaDto> SaveDefaultShortlistCriteria(PatientShortlistCriteriaDto criteria)
        {
            var validationResult = ValidateCriteria(criteria);
            if (validationResult != null)
            {
                return validationResult;
            }

            var savedCriteria = patientShortlistCriteriaRepository.SaveDefaultCriteria(
                criteria.AssignedToUnitWithinDays,
                criteria.ViewedWithinDays,
                criteria.PinsExpireAfterDays);

            return OperationResult<PatientShortlistCriteriaDto>.Ok(mapper.Map<PatientShortlistCriteriaDto>(savedCriteria));
        }

        /// <summary>
        /// A missing row gives Ok(null) rather than an error, which lets callers tell "no personal
        /// criteria" apart from a failure.
        /// </summary>
        public IOperationResult<PatientShortlistCriteriaDto> GetUserShortlistCriteria(Guid userId)
        {
            var criteria = patientShortlistCriteriaRepository.GetUserCriteria(userId);
            if (criteria == null)
            {
                return OperationResult<PatientShortlistCriteriaDto>.Ok(null);
            }
            var dto = mapper.Map<PatientShortlistCriteriaDto>(criteria);
            // Units is not part of the mapped criteria entity, so it is filled from the separate
            // unit filter rows for the same user.
            dto.Units = patientShortlistCriteriaRepository.GetUnitFilters(userId).Select(unitFilter => unitFilter.UnitId).ToArray();

            return OperationResult<PatientShortlistCriteriaDto>.Ok(dto);
        }

        public IOperationResult<PatientShortlistCriteriaDto> SaveUserShortlistCriteria(Guid userId, PatientShortlistCriteriaDto criteria)
        {
            var validationResult = ValidateCriteria(criteria);
            if (validationResult != null)
            {
                return validationResult;
            }

            var savedCriteria = patientShortlistCriteriaRepository.SaveUserCriteria(
                userId,
                criteria.AssignedToUnitWithinDays,
                criteria.ViewedWithinDays,
                criteria.PinsExpireAfterDays,
                criteria.Units);

            // The units are read back after the save, so the response shows what the repository
            // stored rather than echoing the request's list.
            var units = patientShortlistCriteriaRepository.GetUnitFilters(userId);

            var result = mapper.Map<PatientShortlistCriteriaDto>(savedCriteria);
            result.Units = units.Select(unit => unit.UnitId).ToArray();

            return OperationResult<PatientShortlistCriteriaDto>.Ok(result);
        }

        /// <summary>
        /// Exceptions from the repository are logged with the user id and returned as ServerError
        /// instead of propagating.
        /// </summary>
        public IOperationResult DeleteUserShortlistCriteria(Guid userId)
        {
            try
            {
                patientShortlistCriteriaRepository.DeleteUserCriteria(userId);
                return OperationResult.Ok();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to delete user criteria for user with id: {userId}.", ex);
                return OperationResult.Error(OperationStatus.ServerError);
            }
        }

        /// <summary>
        /// When the repository returns no pin row, the reply echoes the requested state. Otherwise
        /// the pinned flag is the inverse of IsDeleted, so a row with IsDeleted true is reported as
        /// IsPinned false.
        /// </summary>
        public IOperationResult<PatientShortlistPinDto> TogglePatientPin(
            Guid userId,
            Guid patientId,
            bool pinned,
            DateTime? changeDateUtc = null)
        {
            var updatedPin = patientShortlistCriteriaRepository.TogglePin(userId, patientId, pinned, changeDateUtc);

            if (updatedPin == null)
            {
                return OperationResult<PatientShortlistPinDto>.Ok(new PatientShortlistPinDto
                {
                    IsPinned = pinned,
                    PatientId = patientId,
                    StaffUserId = userId
                });
            }

            return OperationResult<PatientShortlistPinDto>.Ok(new PatientShortlistPinDto
            {
                IsPinned = !updatedPin.IsDeleted,
                PatientId = updatedPin.PatientId,
                StaffUserId = updatedPin.StaffUserId
            });
        }

        /// <summary>
        /// A null return means valid. The checks run in order and only the first failure is
        /// returned, and the ranges are inclusive (1..90, 1..90, 1..730). For example,
        /// ViewedWithinDays of 91 fails even when the other values are fine, while 90 passes.
        /// criteria is dereferenced without a null check.
        /// </summary>
        private static OperationResult<PatientShortlistCriteriaDto> ValidateCriteria(PatientShortlistCriteriaDto criteria)
        {
            if (criteria.AssignedToUnitWithinDays <= 0 || criteria.AssignedToUnitWithinDays > 90)
            {
                return OperationResult<PatientShortlistCriteriaDto>.Error(OperationStatus.ValidationFailure, "Assigned to unit within days needs to be between 1 and 90.");
            }

            if (criteria.ViewedWithinDays <= 0 || criteria.ViewedWithinDays > 90)
            {
                return OperationResult<PatientShortlistCriteriaDto>.Error(OperationStatus.ValidationFailure, "Viewed within days needs to be between 1 and 90.");
            }

            if (criteria.PinsExpireAfterDays <= 0 || criteria.PinsExpireAfterDays > 730)
            {
                return OperationResult<PatientShortlistCriteriaDto>.Error(OperationStatus.ValidationFailure, "Pins expire after days needs to be between 1 and 730.");
            }

            return null;
        }
    }
}
