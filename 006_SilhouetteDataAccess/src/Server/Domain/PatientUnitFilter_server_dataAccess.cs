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
  /// A processor class that manipulates data held in the 'PatientUnitFilter'table.
  /// </summary>
  class PatientUnitFilter_server_dataAccess : PatientUnitFilter_dataAccess, IPatientUnitFilter_dataAccess
  {
    /// <summary>
    /// A constructor that takes a database connection as a parameter.
    /// </summary>
    /// <param name="connection">A database connection to use with this data processor.</param>
    public PatientUnitFilter_server_dataAccess(IDataAccess connection) : base(connection) {}

    /// <summary>
    /// Gets the filters based on a user Id
    /// </summary>
    /// <param name="userId">The user Id of the requested filters.</param>
    /// <returns>A list of the filters based on the user.</returns>
    public IReadOnlyList<PatientUnitFilter_rowdata> GetByUser(Guid userId)
    {
      // Deleted filters are excluded; a user with none gets an empty list.
      string sql = GetStandardSelect(false, tableNameAlias + ".staffUserFk = @userId");

      using (IDbCommand cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@userId", DbType.Guid, userId);

        return doSelectQuery(cmd);
      }
    }
  }
}
