using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data Access Interface for the assessment_action_output_email table
    /// </summary>
    public interface IAssessmentActionOutputEmail_dataAccess : IDataAccessBase<AssessmentActionOutputEmail_rowdata>
    {
        /// <summary>
        /// Retrieves all <see cref="AssessmentActionOutputEmail_rowdata"/> for the specified assessment action
        /// </summary>
        /// <param name="assessmentActionId">The <see cref="AssessmentAction_rowdata"/> id</param>
        /// <param name="includeDeleted">Flag indicating whether to include any deleted items</param>
        /// <returns>A list of <see cref="AssessmentActionOutputEmail_rowdata"/> for the specified action</returns>
        IList<AssessmentActionOutputEmail_rowdata> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false);

        /// <summary>
        /// Retrieves all <see cref="AssessmentActionOutputEmail_rowdata"/> for the specified assessment type
        /// </summary>
        /// <param name="assessmentTypeId">The <see cref="AssessmentType_rowdata"/> id</param>
        /// <param name="offset">The row to start return values from, zero based</param>
        /// <param name="fetch">The number of rows to retrieve</param>
        /// <param name="includeDeleted">Flag indicating whether to include any deleted items</param>
        /// <returns>All <see cref="AssessmentActionOutputEmail_rowdata"/> for the specified assessment type</returns>
        IList<AssessmentActionOutputEmail_rowdata> SelectByAssessmentType(Guid assessmentTypeId, int offset, int fetch, bool includeDeleted);

        /// <summary>
        /// Retrieves all <see cref="AssessmentActionOutputEmail_rowdata"/> that references the specified
        /// <see cref="RecipientGroup_rowdata"/>
        /// </summary>
        /// <param name="recipientGroupId">The <see cref="RecipientGroup_rowdata"/> id</param>
        /// <param name="includeDeleted">Flag indicating whether to include any deleted items</param>
        /// <returns>All <see cref="AssessmentActionOutputEmail_rowdata"/> that reference the specified recipient group</returns>
        IList<AssessmentActionOutputEmail_rowdata> SelectByRecipientGroup(Guid recipientGroupId, bool includeDeleted = false);
    }
}
