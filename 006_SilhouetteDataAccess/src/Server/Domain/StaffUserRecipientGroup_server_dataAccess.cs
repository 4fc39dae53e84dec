using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for StaffUserRecipientGroup
  /// Implements IStaffUserRecipientGroup_dataAccess
  /// </summary>
  internal partial class StaffUserRecipientGroup_server_dataAccess : StaffUserRecipientGroup_dataAccess, IStaffUserRecipientGroup_dataAccess
  {
    /// <summary>
    /// The StaffUserRecipientGroup_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the StaffUserRecipientGroup entity.</param>
    public StaffUserRecipientGroup_server_dataAccess(IDataAccess connection) : base(connection)
    {
    }

    /// <summary>
    /// Select all staff users in a specific recipient group
    /// </summary>
    /// <param name="recipientGroupId">Recipient group id</param>
    /// <param name="offset">The offset range (start point)</param>
    /// <param name="fetch">The fetch range (number of items from offset start point)</param>
    /// <param name="includeDeleted">Should deleted objects be included</param>
    /// <returns>A list of StaffUserRecipientGroup row representing the staff users in a recipient group</returns>
    public IList<StaffUserRecipientGroup_rowdata> SelectByRecipientGroupId(Guid recipientGroupId, int? offset, int? fetch, bool includeDeleted)
    {
      string preparedCommand = GetStandardSelect(includeDeleted, "recipientGroupFk = @recipientGroupId");
      // OFFSET/FETCH in SQL Server requires an ORDER BY. Ordering by id also keeps pages stable
      // between calls.
      preparedCommand += " ORDER BY id";

      // Paging applies only when both values are given. With either one null, the whole group is
      // returned.
      if (offset.HasValue && fetch.HasValue)
      {
        preparedCommand += " OFFSET @offset ROWS FETCH NEXT @fetch ROWS ONLY";
      }

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@recipientGroupId", DbType.Guid, recipientGroupId);
        // The paging parameters are added under the same condition as the SQL text, so the
        // placeholders and parameters always agree.
        if (offset.HasValue && fetch.HasValue)
        {
          command.AddParameterWithValue("@offset", DbType.Int32, offset.Value);
          command.AddParameterWithValue("@fetch", DbType.Int32, fetch.Value);
        }

        return doSelectQuery(command);
      }
    }

    /// <summary>
    /// Selects the recipient groups the staff user belongs to.
    /// </summary>
    /// <param name="staffUserId">Staff user id</param>
    /// <param name="includeDeleted">Include deleted objects in the results</param>
    /// <returns>
    /// A list of recipient groups.
    /// </returns>
    public IList<StaffUserRecipientGroup_rowdata> SelectByStaffUserId(Guid staffUserId, bool includeDeleted)
    {
      string preparedCommand = GetStandardSelect(includeDeleted, "staffUserFk = @staffUserFk");

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@staffUserFk", DbType.Guid, staffUserId);
        return doSelectQuery(command);
      }
    }
    
    /// <summary>
    /// Counts the staff users present in a recipient group (isDeleted = 0)
    /// </summary>
    /// <param name="recipientGroupId">Recipient group id</param>
    /// <returns>Number of staff users in recipient group</returns>
    public int CountStaffUsersInGroup(Guid recipientGroupId)
    {
      // Group members whose staff user is soft-deleted are excluded, even if their membership row
      // is still live.
      string preparedCommand =
        @"SELECT COUNT(*) FROM StaffUserRecipientGroup AS surg
                    INNER JOIN StaffUser AS su ON su.id = surg.staffUserFk
                    WHERE recipientGroupFk = @recipientGroupId
                    AND surg.isDeleted = 0 AND su.isDeleted = 0";
      
      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@recipientGroupId", DbType.Guid, recipientGroupId);
        // COUNT(*) yields an int, so the cast holds. An unknown group gives 0 rather than null.
        return (int) DoScalarQuery(command);
      }
    }

    /// <summary>
    /// Counts the recipient groups a staff user has been added to as a member.
    /// </summary>
    /// <param name="staffUserId">Id of the staff user</param>
    /// <param name="includeDeleted">Whether to include deleted records</param>
    /// <returns>Number of recipient groups the staff user is a member of</returns>
    public int CountRecipientGroupsByStaffUser(Guid staffUserId, bool includeDeleted)
    {
      string preparedCommand = GetStandardCount(includeDeleted, "staffUserFk = @staffUserId");

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        command.AddParameterWithValue("@staffUserId", DbType.Guid, staffUserId);
        return (int) DoScalarQuery(command);
      }
    }
  }
}
