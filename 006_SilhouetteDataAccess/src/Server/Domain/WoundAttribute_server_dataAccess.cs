using System.Data.SqlClient;
using NodaTime;
using Silhouette.Common;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///   Centralized Data Access Layer
    /// </summary>
    internal class WoundAttribute_server_dataAccess : WoundAttribute_dataAccess, IWoundAttribute_dataAccess
    {
        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name = "dataAccess">an IDataAccess object</param>
        /// <param name="clock">The clock</param>
        public WoundAttribute_server_dataAccess(IDataAccess dataAccess, IClock clock) : base(dataAccess, clock) { }
    }
}
