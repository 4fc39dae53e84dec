using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for SecurityStamp
  /// Implements ISecurityStamp_dataAccess
  /// </summary>
  internal partial class SecurityStamp_server_dataAccess : SecurityStamp_dataAccess, ISecurityStamp_dataAccess
  {
    /// <summary>
    /// The SecurityStamp_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the SecurityStamp entity.</param>
    public SecurityStamp_server_dataAccess(IDataAccess connection, IClock clock=null) : base(connection, clock)
    {
    }

    /// <summary>
    /// Selects SecurityStamp record by user id.
    /// </summary>
    /// <param name="userId">The user id.</param>
    /// <returns>
    /// SecurityStamp record with specified user id.
    /// </returns>
    public List<SecurityStamp_rowdata> SelectByUserId(Guid userId)
    {
      // Passing false keeps deleted stamps out. The result is still a list, since nothing here
      // limits a user to one stamp row.
      string preparedCommand = GetStandardSelect(false, @"staffUserFk = @userId");

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        // The parameter name must match the @userId placeholder in the where clause, or the
        // command fails when it runs.
        command.AddParameterWithValue("@userId", DbType.Guid, userId);

        return doSelectQuery(command);
      }
    }
  }
}
