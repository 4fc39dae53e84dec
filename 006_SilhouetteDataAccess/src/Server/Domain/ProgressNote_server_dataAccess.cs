using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;
namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    /// A processor class to manipulate data held in the 'ProgressNote' table.
    /// </summary>
    internal class ProgressNote_server_dataAccess : ProgressNote_dataAccess, IProgressNote_dataAccess
    {
        /// <summary>
        /// A constructor that takes only a processor as a parameter.
        /// </summary>
        /// <param name="connection">The database connection for this processor to use.</param>
        /// <param name="clock">A clock used to determining system timings.</param> 
        public ProgressNote_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock) { }
    }
}
