/*
 * Declares lookups of image baselines, returned as arrays, either by patient id or by wound id.
 */
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;
using System;

namespace Silhouette.Api.Wound
{
    public interface IImageBaselineService
    {
        IOperationResult<ImageBaselineDto[]> GetPatientImageBaselines(Guid patientId);
        IOperationResult<ImageBaselineDto[]> GetWoundImageBaselines(Guid woundId);
    }
}
