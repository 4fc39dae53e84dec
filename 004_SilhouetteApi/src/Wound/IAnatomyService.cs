/*
 * Declares anatomy queries: an ETag for the anatomy data, the anatomy list itself, and a bulk
 * update of anatomy codes that returns a list.
 */
using Silhouette.Common.OperationHandling;
using Silhouette.Api.Wound.Dto;
using System.Collections.Generic;

namespace Silhouette.Api.Wound
{
    public interface IAnatomyService
    {
        /// <summary>
        /// Unlike most services here, these methods return the concrete OperationResult type rather
        /// than an interface.
        /// </summary>
        OperationResult<string> GetETag();

        OperationResult<IReadOnlyList<AnatomyDto>> AnatomyList();

        OperationResult<IReadOnlyList<AnatomyDto>> UpdateAnatomyCodes(List<AnatomyDto> anatomyDtos);
    }
}
