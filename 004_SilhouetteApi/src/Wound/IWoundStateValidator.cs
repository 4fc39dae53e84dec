using System;
using System.Collections.Generic;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// Each check returns a list of errors, and an empty list means the operation may go ahead.
    /// </summary>
    public interface IWoundStateValidator
    {
        /// <summary>
        /// Check wound state can be created.
        /// </summary>
        /// <param name="woundState">Wound state dto.</param>
        IReadOnlyList<OperationError> CanCreate(WoundStateDto woundState);

        /// <summary>
        /// Check wound state can be updated.
        /// </summary>
        /// <param name="woundState">Wound state dto.</param>
        IReadOnlyList<OperationError> CanUpdate(WoundStateDto woundState);

        /// <summary>
        /// Check wound state can be deleted.
        /// </summary>
        /// <param name="woundStateId">Wount state id.</param>
        IReadOnlyList<OperationError> CanDelete(Guid woundStateId);
    }
}
