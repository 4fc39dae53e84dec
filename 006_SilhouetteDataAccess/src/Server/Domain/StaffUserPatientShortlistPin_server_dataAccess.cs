using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using NodaTime;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for StaffUserPatientShortlistPin
  /// Implements IStaffUserPatientShortlistPin_dataAccess
  /// </summary>
  internal partial class StaffUserPatientShortlistPin_server_dataAccess : StaffUserPatientShortlistPin_dataAccess, IStaffUserPatientShortlistPin_dataAccess
  {
    /// <summary>
    /// The StaffUserPatientShortlistPin_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the StaffUserPatientShortlistPin entity.</param>
    public StaffUserPatientShortlistPin_server_dataAccess(IDataAccess connection, IClock clock=null) : base(connection, clock)
    {
    }

    /// <summary>
    /// Selects all of the shortlist pins for the specified staff user.
    /// </summary>
    /// <param name="staffUserId"> Staff user id</param>
    /// <param name="includeDeleted">Whether to include shortlist pins that were marked as deleted.</param>
    /// <returns>
    /// The list of shortlist pin record rows.
    /// </returns>
    public IList<StaffUserPatientShortlistPin_rowdata> SelectByUser(Guid staffUserId, bool includeDeleted)
    {
      // The includeDeleted flag is passed straight through, so callers choose whether soft-deleted
      // pins appear in the list.
      string preparedCommand = GetStandardSelect(includeDeleted, "staffUserFk = @staffUserId");

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@staffUserId", DbType.Guid, staffUserId);
        return doSelectQuery(command);
      }
    }
    
    /// <summary>
    /// Selects the pin record for the specified staff user and patient.
    /// </summary>
    /// <param name="staffUserId">Staff user id</param>
    /// <param name="patientId">Patient id</param>
    /// <param name="includeDeleted">Whether to include deleted pins in the search.</param>
    /// <returns>
    /// Returns the pin record for the specified staff user and patient; null if it doesn&apos;t exist.
    /// </returns>
    public StaffUserPatientShortlistPin_rowdata SelectByUserAndPatient(Guid staffUserId, Guid patientId, bool includeDeleted)
    {
      // Duplicate pins for the same user and patient can exist. TOP 1 with the newest
      // serverChangeDate first makes the most recently changed pin the one returned.
      string preparedCommand = GetBasicTopSelect(includeDeleted, "staffUserFk = @staffUserId AND patientFk = @patientId", "1") + " ORDER BY serverChangeDate DESC";

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@staffUserId", DbType.Guid, staffUserId);
        command.AddParameterWithValue("@patientId", DbType.Guid, patientId);
        return doSelectOneQuery(command);
      }
    }

    /// <summary>
    /// Selects duplicate pin records. A duplicate pin record is a pin record for a particular staff user and patient after the first one that was added.
    /// </summary>
    /// <returns>
    /// The duplicate pin records.
    /// </returns>
    public IList<StaffUserPatientShortlistPin_rowdata> SelectDuplicates()
    {
      /* This query will select the ids of the duplicate records by staff user id and patient id. Duplicate records are
       * determined through using the row_number() with the partition being the staff user id and patient id, ordered by
       * the record change date descending.
       */
      const string prepareCommand =
        @"
        SELECT  p.*
        FROM    dbo.StaffUserPatientShortlistPin p
        INNER JOIN (
          SELECT  ROW_NUMBER() OVER ( PARTITION BY staffUserFk, patientFk ORDER BY serverChangeDate DESC ) AS Ix,
                  id
          FROM    dbo.StaffUserPatientShortlistPin
          WHERE   isDeleted = 0
        ) AS d ON p.id = d.id
        WHERE   d.Ix > 1";

      // The subquery ranks only non-deleted pins, so deleted ones never count toward duplicates.
      // The newest pin in each user and patient pair gets Ix = 1 and is kept. For example, three
      // live pins for one pair return the two older ones.
      using (IDbCommand command = GetCommand(prepareCommand))
      {
        return doSelectQuery(command);
      }
    }
  }
}
