using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;
namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    /// A processor class to manipulate data held in the 'ReportTemplate' table.
    /// </summary>
    internal class ReportTemplate_server_dataAccess : ReportTemplate_dataAccess, IReportTemplate_dataAccess
    {
        /// <summary>
        /// A constructor that takes only a processor as a parameter.
        /// </summary>
        /// <param name="connection">The database connection for this processor to use.</param>
        /// <param name="clock">A clock used to determining system timings.</param> 
        public ReportTemplate_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock) { }
    }
}
