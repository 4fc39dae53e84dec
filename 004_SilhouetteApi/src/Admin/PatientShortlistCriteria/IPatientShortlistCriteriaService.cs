/*
 * Manages patient shortlist criteria at two levels, a default set and a per-user set, and lets a
 * user pin or unpin patients.
 */
using Silhouette.Common.OperationHandling;
using System;

namespace Silhouette.Api.Admin.PatientShortlistCriteria;

public interface IPatientShortlistCriteriaService
{
    IOperationResult<PatientShortlistCriteriaDto> GetAppliedShortlistCriteria(Guid userId);
    IOperationResult<PatientShortlistCriteriaDto> GetDefaultShortlistCriteria();
    IOperationResult<PatientShortlistCriteriaDto> SaveDefaultShortlistCriteria(PatientShortlistCriteriaDto criteria);
    IOperationResult<PatientShortlistCriteriaDto> GetUserShortlistCriteria(Guid userId);
    IOperationResult<PatientShortlistCriteriaDto> SaveUserShortlistCriteria(Guid userId, PatientShortlistCriteriaDto criteria);
    /// <summary>
    /// Only the user-level criteria can be deleted, because the interface offers no delete for the
    /// default set.
    /// </summary>
    IOperationResult DeleteUserShortlistCriteria(Guid userId);
    /// <summary>
    /// The change time is an optional UTC value that defaults to null; the call returns the
    /// resulting pin.
    /// </summary>
    IOperationResult<PatientShortlistPinDto> TogglePatientPin(Guid userId, Guid patientId, bool pinned, DateTime? changeDateUtc = null);
}
