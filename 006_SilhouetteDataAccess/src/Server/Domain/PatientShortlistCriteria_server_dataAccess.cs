using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// A processor class that manipulates data held in the 'PatientShortlistCriteria'table.
  /// </summary>
  class PatientShortlistCriteria_server_dataAccess : PatientShortlistCriteria_dataAccess, IPatientShortlistCriteria_dataAccess
  {
    /// <summary>
    /// A constructor that takes a database connection as a parameter.
    /// </summary>
    /// <param name="connection">A database connection to use with this data processor.</param>
    public PatientShortlistCriteria_server_dataAccess(IDataAccess connection) : base(connection) {}

    /// <summary>
    /// Gets the single filter (row) that is considered the default (the one that has no user, but is the system filter)
    /// </summary>
    /// <returns>A PatientShortlistCriteria_rowdata object for the default filter</returns>
    public PatientShortlistCriteria_rowdata GetDefaultFilter()
    {
      // A null staffUserFk marks the system filter; IS NULL is needed because "= NULL" never
      // matches in SQL.
      string sql = GetStandardSelect(false, tableNameAlias + ".staffUserFk IS NULL");

      using (IDbCommand cmd = GetCommand(sql))
      {
        // Only one row is read, so if several rows have no user, which one is returned is not
        // defined by this query.
        return doSelectOneQuery(cmd);
      }
    }

    /// <summary>
    /// Gets the designated filter for the given user.
    /// </summary>
    /// <param name="userId">The user Id</param>
    /// <returns>The available filter for the user, if the user is the owner of that filter; otherwise null</returns>
    public PatientShortlistCriteria_rowdata GetUserFilter(System.Guid userId)
    {
      // Only a filter owned by this user matches; this never falls back to the default filter.
      string sql = GetStandardSelect(false, tableNameAlias + ".staffUserFk = @userId");

      using (IDbCommand cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@userId", DbType.Guid, userId);
        // One row is read, so a user with several non-deleted filters gets only one of them.
        return doSelectOneQuery(cmd);
      }
    }
  }
}
