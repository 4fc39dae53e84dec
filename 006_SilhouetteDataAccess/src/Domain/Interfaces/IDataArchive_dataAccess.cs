using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for data archive rows.
	/// </summary>
	public interface IDataArchive_dataAccess : IDataAccessBase<DataArchive_rowdata>
	{
	    /// <summary>
	    /// Selects all the data archives.
	    /// </summary>
	    /// <returns>A collection of <see cref="DataArchive_rowdata"/>.</returns>
		IList<DataArchive_rowdata> SelectAll();
	}
}
