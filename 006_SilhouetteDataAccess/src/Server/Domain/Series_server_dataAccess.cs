using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for Series
  /// Implements ISeries_dataAccess
  /// </summary>
  internal partial class Series_server_dataAccess : Series_dataAccess, ISeries_dataAccess
  {
    /// <summary>
    /// The Series_server_dataAccess constructor.
    /// </summary>
    /// <param name="dataAccess">The data access layer through which DB operations can be performed on the Series entity.</param>
    /// <param name="timeZoneProvider"> The time zone provider.</param>
    public Series_server_dataAccess(IDataAccess dataAccess, IDateTimeZoneProvider timeZoneProvider) : base(dataAccess, timeZoneProvider)
    {
    }
  }
}
