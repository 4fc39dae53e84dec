/*
 * Declares one read that returns a wound's graph data, given the wound id, as a read-only list.
 */
using System;
using System.Collections.Generic;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Wound
{
    public interface IGraphMeasurementService
    {
        IOperationResult<IReadOnlyList<WoundGraphDto>> GetWoundGraphs(Guid woundId);
    }
}
