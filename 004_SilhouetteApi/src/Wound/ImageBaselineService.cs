/*
 * Exposes patient and wound image baselines as operation results, mapping data-access records into
 * DTOs with ImageBaselineDto.Map. Both methods are explicit interface implementations, reachable
 * only through an IImageBaselineService reference, and both turn any exception into an
 * UnexpectedException error.
 */
using System;
using System.Linq;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Measurements;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// Provides an implementation of <see cref="IImageBaselineService"/>.
    /// </summary>
    public class ImageBaselineService : IImageBaselineService
    {
        private readonly IImageBaselineDataAccess imageBaselineDataAccess;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageBaselineService"/> class
        /// </summary>
        /// <param name="imageBaselineDataAccess">An instance of the <see cref="IImageBaselineDataAccess"/></param>
        public ImageBaselineService(IImageBaselineDataAccess imageBaselineDataAccess)
        {
            this.imageBaselineDataAccess = imageBaselineDataAccess ?? throw new ArgumentNullException(nameof(imageBaselineDataAccess));
        }

        IOperationResult<ImageBaselineDto[]> IImageBaselineService.GetPatientImageBaselines(Guid patientId)
        {
            try
            {
                // ToArray runs inside the try, so any exception raised while enumerating the
                // records or mapping them is caught here; the exception itself is not carried into
                // the error result.
                ImageBaselineDto[] results = this.imageBaselineDataAccess.GetPatientImageBaselines(patientId).Select(ImageBaselineDto.Map).ToArray();
                return OperationResult<ImageBaselineDto[]>.Ok(results);
            }
            catch
            {
                return OperationResult<ImageBaselineDto[]>.Error(OperationStatus.UnexpectedException);
            }
        }

        IOperationResult<ImageBaselineDto[]> IImageBaselineService.GetWoundImageBaselines(Guid woundId)
        {
            try
            {
                // Same pattern as the patient lookup, keyed by wound Id.
                ImageBaselineDto[] results = this.imageBaselineDataAccess.GetWoundImageBaselines(woundId).Select(ImageBaselineDto.Map).ToArray();
                return OperationResult<ImageBaselineDto[]>.Ok(results);
            }
            catch
            {
                return OperationResult<ImageBaselineDto[]>.Error(OperationStatus.UnexpectedException);
            }
        }
    }
}
