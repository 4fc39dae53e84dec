using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;


namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// A processor class to manipulate data held in the 'PatientAttribute' table.
  /// </summary>
  internal class PatientAttribute_server_dataAccess : PatientAttribute_dataAccess, IPatientAttribute_dataAccess
  {
    /// <summary>
    /// A constructor that takes only a processor as a parameter.
    /// </summary>
    /// <param name="dataAccess">The data access container for this processor to use.</param>
    public PatientAttribute_server_dataAccess(IDataAccess dataAccess) : base(dataAccess) {}
  }
}
