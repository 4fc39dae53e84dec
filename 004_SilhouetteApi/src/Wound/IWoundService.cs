using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Wound
{
    public interface IWoundService
    {
        /// <summary>
        /// Get a list of wounds for a given patient.
        /// </summary>
        /// <param name="patientId">The patient id</param>
        IOperationResult<List<WoundDto>> GetWoundsForPatient(Guid patientId);

        /// <summary>
        /// Validates the provided data and,
        /// if valid, creates a new wound.
        /// </summary>
        /// <param name="wound"></param>
        IOperationResult<WoundDto> Create(WoundCreateDto wound);

        /// <summary>
        /// Validates the provided data and,
        /// if valid, updates an existing wound.
        /// </summary>
        /// <param name="wound"></param>
        IOperationResult<WoundDto> Update(WoundCreateDto wound);

        Task<IOperationResult> DeleteWound(Guid woundId, string reason);

        IOperationResult<WoundDto> UpdateBaselineDate(Guid woundId, BaselineDateChangeDto newBaselineDate);
    }
}
