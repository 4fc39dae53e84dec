using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data Access Interface for the assessment_action_unit table
    /// </summary>
    public interface IAssessmentActionUnit_dataAccess : IDataAccessBase<AssessmentActionUnit_rowdata>
    {
        /// <summary>
        /// Retrieves all <see cref="AssessmentActionUnit_rowdata"/> for the specified assessment action
        /// </summary>
        /// <param name="assessmentActionId">The <see cref="AssessmentAction_rowdata"/> id</param>
        /// <param name="includeDeleted">Flag indicating whether to include deleted items</param>
        /// <returns>The list of <see cref="AssessmentActionUnit_rowdata"/> for the specified action</returns>
        IList<AssessmentActionUnit_rowdata> SelectByAssessmentAction(Guid assessmentActionId, bool includeDeleted = false);

        /// <summary>
        /// Retrieves all <see cref="AssessmentActionUnit_rowdata"/> that references the specified unit
        /// </summary>
        /// <param name="unitId">The <see cref="Unit_rowdata"/> id</param>
        /// <param name="includeDeleted">Flag indicating whether to include deleted items</param>
        /// <returns>The list of <see cref="AssessmentActionUnit_rowdata"/> that references the specified unit</returns>
        IList<AssessmentActionUnit_rowdata> SelectByUnit(Guid unitId, bool includeDeleted = false);
    }
}
