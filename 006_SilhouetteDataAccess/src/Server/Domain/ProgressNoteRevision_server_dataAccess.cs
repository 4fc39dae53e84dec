using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;
namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    /// A processor class to manipulate data held in the 'ProgressNoteRevision' table.
    /// </summary>
    internal class ProgressNoteRevision_server_dataAccess : ProgressNoteRevision_dataAccess, IProgressNoteRevision_dataAccess
    {
    /// <summary>
    /// A constructor that takes only a processor as a parameter.
    /// </summary>
    /// <param name="connection">The database connection for this processor to use.</param>
    /// <param name="clock">A clock used to determining system timings.</param>
    /// <param name="dateTimeZoneProvider">The timezone provider, used to track timezone changes.</param> 
    public ProgressNoteRevision_server_dataAccess(IDataAccess connection, IDateTimeZoneProvider dateTimeZoneProvider, IClock clock = null) : base(connection, dateTimeZoneProvider, clock) { }
    }
}
