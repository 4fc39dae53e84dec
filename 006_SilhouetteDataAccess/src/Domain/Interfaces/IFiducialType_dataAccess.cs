using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for fiducial type rows.
	/// </summary>
	public interface IFiducialType_dataAccess : IDataAccessBase<FiducialType_rowdata>
	{
		/// <summary>
		/// Selects all records.
		/// </summary>
		/// <returns>The collection of all <see cref="FiducialType_rowdata"/>.</returns>
		IList<FiducialType_rowdata> SelectAll();

		/// <summary>
		/// Unlike a plain select, this loads the row together with its additional properties.
		/// </summary>
		FiducialType_rowdata SelectWithAdditionalProperties(Guid id);
	}
}
