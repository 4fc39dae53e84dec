using System.Collections.Generic;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// Same convention as IWoundStateValidator: an empty list means the data is valid.
    /// </summary>
    public interface IWoundValidator
    {
        /// <summary>
        /// Check wound can be created.
        /// </summary>
        /// <param name="woundCreateDto">Wound dto.</param>
        IReadOnlyList<OperationError> CanCreate(WoundCreateDto woundCreateDto);

        /// <summary>
        /// Check wound can be updated.
        /// </summary>
        /// <param name="woundCreateDto">Wound dto.</param>
        IReadOnlyList<OperationError> CanUpdate(WoundCreateDto woundCreateDto);
    }
}
