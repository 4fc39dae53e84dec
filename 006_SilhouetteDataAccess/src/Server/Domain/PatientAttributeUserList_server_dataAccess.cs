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
  /// A processor class to manipulate data held in the 'PatientAttributeUserList' table.
  /// </summary>
  internal class PatientAttributeUserList_server_dataAccess : PatientAttributeUserList_dataAccess, IPatientAttributeUserList_dataAccess
  {
    /// <summary>
    /// A constructor that takes only a processor as a parameter.
    /// </summary>
    /// <param name="connection">The database connection for this processor to use.</param>
    /// <param name="clock">A clock used to determining system timings.</param> 
    public PatientAttributeUserList_server_dataAccess(Silhouette.DataAccess.Domain.IDataAccess connection, IClock clock = null) : base(connection, clock) {}

    /// <summary>
    /// Returns an indexed List of all the resources associated with this attribute
    /// </summary>
    public IReadOnlyList<PatientAttributeUserList_rowdata> GetByPatientAttributeId(Guid patientAttributeId)
    {
      // Soft-deleted links are excluded; the rows come back in the database's order, as no ORDER
      // BY is given.
      string sql = "SELECT * FROM PatientAttributeUserList WHERE patientAttributeFk = @patientAttributeId and isDeleted = 0";

      using (IDbCommand cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@patientAttributeId", DbType.Guid, patientAttributeId);

        // An empty list is returned when the attribute has no live links.
        return doSelectQuery(cmd);
      } 
    }

  }
}
