using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for e-mail statistics. The statistics are read from the top row of
	/// their table.
	/// </summary>
	public interface IEmailStatistics_dataAccess : IDataAccessBase<EmailStatistics_rowdata>
	{
        /// <summary>
        /// Gets the top row off the Emailstatistics table.
        /// </summary>
		EmailStatistics_rowdata SelectTopRow();
	}
}
