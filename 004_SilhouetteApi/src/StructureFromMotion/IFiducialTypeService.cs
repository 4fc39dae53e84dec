/*
 * Declares listing, reading, creating, updating and deleting fiducial types, and making one the
 * default, with each call returning an operation result.
 */
using System;
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.StructureFromMotion
{
    public interface IFiducialTypeService
    {
        /// <summary>
        /// The includeDisabled flag decides whether disabled types appear in the list.
        /// </summary>
        IOperationResult<IList<FiducialTypeDto>> GetAll(bool includeDisabled);
        IOperationResult<FiducialTypeDetailsDto> Get(Guid id);
        IOperationResult<FiducialTypeDto> Create(FiducialTypeDto dto);
        IOperationResult<FiducialTypeDto> Update(Guid id, FiducialTypeDto dto);
        IOperationResult<FiducialTypeDto> MakeDefault(Guid id);
        IOperationResult Delete(Guid id);
    }
}
