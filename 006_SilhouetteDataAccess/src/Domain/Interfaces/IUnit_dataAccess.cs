using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Storage contract for units.
    /// </summary>
    public interface IUnit_dataAccess : IDataAccessBase<Unit_rowdata>
    {
        /// <summary>
        /// Returns the units an access group can see.
        /// </summary>
        List<Unit_rowdata> SelectAllVisibleToAccessGroup(Guid accessGroupId);

        /// <summary>
        /// Returns the units in a clinical export.
        /// </summary>
        List<Unit_rowdata> SelectAllRelatedToClinicalExport(Guid clinicalExportId);

        /// <summary>
        /// Returns the units in a data archive.
        /// </summary>
        List<Unit_rowdata> SelectAllRelatedToDataArchive(Guid dataArchiveId);

        /// <summary>
        /// Returns a Unit rather than a row class, looked up by name.
        /// </summary>
        Unit SelectByName(String unitName);

        /// <summary>
        /// Returns the units linked to an assessment action.
        /// </summary>
        IList<Unit_rowdata> SelectForAssessmentAction(Guid assessmentActionId, bool includeDeleted = false);

        /// <summary>
        /// Gets all units that a user can select from in clinical.
        /// Appropriate for clinical selections as it content filters out home units
        /// </summary>
        List<Unit_rowdata> SelectVisibleToClinicalUser(Guid userStaffUserId);
    }
}
