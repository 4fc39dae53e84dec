/*
 * Creates home users, searches them page by page, and manages which patients each home user is
 * linked to.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Patient.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Silhouette.Api.Admin.User;

public interface IHomeUserService
{
    Task<IOperationResult<HomeUserDto>> CreateHomeUserAsync(HomeUserDto unitDto);
    IOperationResult<IList<HomeUserDto>> GetHomeUsersByPatient(Guid patientId);
    IOperationResult<AssociatedPatientsToHomeUserDto> GetAssociatedPatients(Guid homeUserId);
    /// <summary>
    /// The role and destination patient filters are nullable Guids and can be left out, and results
    /// come back as a paginated dataset.
    /// </summary>
    IOperationResult<PaginatedDatasetResponse<HomeUserDto>> SearchHomeUsers(string nameQuery, Guid? roleId, Guid? destinationPatientId, int pageNumber, int pageSize);
    IOperationResult AssociateHomeUserToPatient(Guid homeUserId, Guid patientId);
    /// <summary>
    /// Sets the link between one home user and one patient to the given access status.
    /// </summary>
    IOperationResult UpdatePatientAssociation(Guid homeUserId, Guid patientId, StaffUserPatientAccessStatus newStatus);
}
