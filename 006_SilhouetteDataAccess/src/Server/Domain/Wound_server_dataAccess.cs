using System.Data.SqlClient;
using NodaTime;
using Silhouette.Common;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Server.Domain;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///   Centralized Data Access Layer
    /// </summary>
    internal class Wound_server_dataAccess : Wound_dataAccess, IWound_dataAccess
    {
        /// <summary>
        ///   Constructor
        /// </summary>
        public Wound_server_dataAccess(IDataAccess dataAccess, IDateTimeZoneProvider tzdb, IClock clock) : base(dataAccess, tzdb, clock) { }
    }
}
