using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for clinical export rows.
	/// </summary>
	public interface IClinicalExport_dataAccess : IDataAccessBase<ClinicalExport_rowdata>
    {
		/// <summary>
		/// Selects the <see cref="ClinicalExport_rowdata"/> matching the <see cref="ClinicalExport_rowdata.StaffUserFk"/>.
		/// </summary>
		/// <param name="staffUserId">The <see cref="ClinicalExport_rowdata.StaffUserFk"/> value.</param>
		/// <param name="maximumAgeOfClinicalExportUtc">The utc <see cref="DateTime"/> value representing that maximum age of
		/// a <see cref="ClinicalExport_rowdata"/> instance.</param>
		/// <param name="includeDeleted"><c>true</c> to include records that have been marked as deleted; otherwise, <c>false</c>.</param>
		/// <returns>A collection of <see cref="ClinicalExport_rowdata"/> instances matching the <paramref name="staffUserId"/> value.</returns>
		IList<ClinicalExport_rowdata> SelectByStaffUser(Guid staffUserId, DateTime maximumAgeOfClinicalExportUtc, bool includeDeleted = false);

        /// <summary>
        /// Selects the <see cref="ClinicalExport_rowdata"/> records that were created befored the specified date.
        /// </summary>
        /// <param name="createdDateTimeUtc">The clinical export creation date value.</param>
        /// <param name="includeDeleted"><c>true</c> to include records that have been marked as deleted; otherwise, <c>false</c>.</param>
        /// <returns>A collection of <see cref="ClinicalExport_rowdata"/> instances matching the <see cref="ClinicalExport_rowdata.CreatedDateTimeUtc"/>.</returns>
        IList<ClinicalExport_rowdata> SelectRecordsCreatedBefore(DateTime createdDateTimeUtc, bool includeDeleted);
    }
}
