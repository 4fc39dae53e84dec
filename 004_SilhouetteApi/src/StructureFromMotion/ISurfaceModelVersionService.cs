/*
 * Declares a single query that lists the surface model versions as an operation result.
 */
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.StructureFromMotion
{
    public interface ISurfaceModelVersionService
    {
        IOperationResult<IList<SurfaceModelVersionDto>> GetAll();
    }
}
