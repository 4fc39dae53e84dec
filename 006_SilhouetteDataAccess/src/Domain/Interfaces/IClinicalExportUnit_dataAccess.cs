using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for clinical export unit rows. Deleted rows are excluded by default.
	/// </summary>
	public interface IClinicalExportUnit_dataAccess : IDataAccessBase<ClinicalExportUnit_rowdata>
    {
		/// <summary>
		/// Selects the clinical export records matching the <see cref="ClinicalExportUnit_rowdata.ClinicalExportFk"/>.
		/// </summary>
		/// <param name="clinicalExportId">The clinical export ID.</param>
		/// <param name="includeDeleted"><c>true</c>to include deleted records; otherwise, <c>false</c>.</param>
		/// <returns>A collection of Clinical Export <see cref="ClinicalExportUnit_rowdata"/> instances.</returns>
		IList<ClinicalExportUnit_rowdata> SelectByClinicalExport(Guid clinicalExportId, bool includeDeleted = false);
	}
}
