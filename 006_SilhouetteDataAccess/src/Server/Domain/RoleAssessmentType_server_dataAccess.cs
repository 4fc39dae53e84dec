using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Server.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;


namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// A processor class to manipulate data held in the 'RoleAssessmentType' table.
  /// </summary>
  internal class RoleAssessmentType_server_dataAccess : RoleAssessmentType_dataAccess, IRoleAssessmentType_dataAccess
  {
    /// <summary>
    /// A constructor that takes only a processor as a parameter.
    /// </summary>
    /// <param name="connection">The database connection for this processor to use.</param>
    public RoleAssessmentType_server_dataAccess(Silhouette.DataAccess.Domain.IDataAccess connection) : base(connection, null) {}
  }
}
