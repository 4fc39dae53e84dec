using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data Access Interface for the assessment_action table
    /// </summary>
    public interface IAssessmentAction_dataAccess : IDataAccessBase<AssessmentAction_rowdata>
    {
        /// <summary>
        /// Retrieves all <see cref="AssessmentAction_rowdata"/> for the specified assessment type
        /// </summary>
        /// <param name="assessmentTypeId">The assessment type id</param>
        /// <param name="includeDeleted">Flag indicating whether to include any deleted actions</param>
        /// <returns>A list of <see cref="AssessmentAction_rowdata"/> for the specified assessment type</returns>
        List<AssessmentAction_rowdata> SelectByAssessmentType(Guid assessmentTypeId, bool includeDeleted = false);

        /// <summary>
        /// Retrieves all <see cref="AssessmentAction_rowdata"/> for the specified <see cref="RecipientGroup_rowdata"/>
        /// </summary>
        /// <param name="recipientGroupId">The <see cref="RecipientGroup_rowdata"/> id</param>
        /// <param name="includeDeleted">Flag indicating whether to include any deleted actions</param>
        /// <returns>All actions that reference the specified recipient group</returns>
        IList<AssessmentAction_rowdata> SelectByRecipientGroup(Guid recipientGroupId, bool includeDeleted = false);
    }
}
