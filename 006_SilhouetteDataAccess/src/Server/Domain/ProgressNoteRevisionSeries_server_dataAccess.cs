using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;
namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    /// A processor class to manipulate data held in the 'ProgressNoteRevisionSeries' table.
    /// </summary>
    internal class ProgressNoteRevisionSeries_server_dataAccess : ProgressNoteRevisionSeries_dataAccess, IProgressNoteRevisionSeries_dataAccess
    {
        /// <summary>
        /// A constructor that takes only a processor as a parameter.
        /// </summary>
        /// <param name="connection">The database connection for this processor to use.</param>
        /// <param name="clock">A clock used to determining system timings.</param>
        public ProgressNoteRevisionSeries_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock) { }
    }
}
