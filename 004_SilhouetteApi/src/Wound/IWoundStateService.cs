using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Silhouette.Api.Note;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Series = Silhouette.DataAccess.Domain.Series;

namespace Silhouette.Api.Wound
{
    /// <summary>
    /// Wound states within assessments. Create and update run validation first and return errors
    /// rather than throwing.
    /// </summary>
    public interface IWoundStateService
    {
        /// <summary>
        /// Get wound state note fields
        /// </summary>
        /// <param name="seriesId">The assessment series Id</param>
        /// <param name="woundId">The wound Id</param>
        /// <returns>The list of wound state note fields</returns>
        List<NoteDto> GetWoundStateNoteFields(Guid seriesId, Guid woundId);

        /// <summary>
        /// Delete a wound state and any desnormalized values linked to it.
        /// </summary>
        /// <param name="woundStateId">The id of the wound state to be deleted.</param>
        /// <param name="reason"></param>
        Task<IOperationResult> DeleteWoundState(Guid woundStateId, string reason);

        /// <summary>
        /// Get wound states for an assessment
        /// </summary>
        /// <param name="request">Search parameters</param>
        /// <returns></returns>
        IOperationResult<List<WoundStateDto>> GetWoundStates(WoundStateSearchRequest request);

        /// <summary>
        /// Validates the provided data and,
        /// if valid, creates a new wound state.
        /// </summary>
        /// <param name="woundState">The wound state</param>
        IOperationResult<WoundStateDto> CreateWoundState(WoundStateDto woundState);

        /// <summary>
        /// Validates the provided data and,
        /// if valid, updates an existing wound state.
        /// </summary>
        /// <param name="woundState">The wound state</param>
        IOperationResult<WoundStateDto> UpdateWoundState(WoundStateDto woundState);

        /// <summary>
        /// The result type is nested in WoundStateService, so this interface depends on that class.
        /// </summary>
        WoundStateService.SaveAssessmentWoundStateResult SaveAssessmentWoundState(Series assessment,
            List<NoteDto> woundStateNotes);

        /// <summary>
        /// Create the wound state for new wound/image set, this is for sync up the baseline if wifi/vpn available.
        /// </summary>
        /// <param name="woundState">The new wound state</param>
        /// <returns></returns>
        IOperationResult CreateWoundStateForNewWound(WoundStateDto woundState);
    }
}
