using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data Access Interface for the assessment_action_output_email_recipient_group table
    /// </summary>
    public interface IAssessmentActionOutputEmailRecipientGroup_dataAccess : IDataAccessBase<AssessmentActionOutputEmailRecipientGroup_rowdata>
    {
        /// <summary>
        /// Retrieves all <see cref="AssessmentActionOutputEmailRecipientGroup_rowdata"/> for the specified assessment action
        /// </summary>
        /// <param name="assessmentActionId">The <see cref="AssessmentAction_rowdata"/> id</param>
        /// <param name="includeDeleted">Flag indicating whether to include any removed recipient groups</param>
        /// <returns>The <see cref="AssessmentActionOutputEmailRecipientGroup_rowdata"/> for the specified assessment action</returns>
        List<AssessmentActionOutputEmailRecipientGroup_rowdata> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false);

        /// <summary>
        /// Retrieves all <see cref="AssessmentActionOutputEmailRecipientGroup_rowdata"/> for the specified 
        /// <see cref="AssessmentActionOutputEmail_rowdata"/>
        /// </summary>
        /// <param name="assessmentActionOutputEmailId">The <see cref="AssessmentActionOutputEmail_rowdata"/> id</param>
        /// <param name="includeDeleted">Flag indicating whether to include deleted items</param>
        /// <returns>All <see cref="AssessmentActionOutputEmailRecipientGroup_rowdata"/> for the specified email</returns>
        IList<AssessmentActionOutputEmailRecipientGroup_rowdata> SelectByAssessmentActionOutputEmail(Guid assessmentActionOutputEmailId, bool includeDeleted = false);
    }
}
