/*
 * Writes the current user's identity and unit access into SQL Server session context on the
 * transaction's connection, through sp_set_session_context, so later statements on that connection
 * can read them. SetUserClaims works out an all-access flag, then stores it and the staff user id
 * with two separate stored-procedure calls.
 */
using System;
using System.Data;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess
{
  public sealed class SessionContextHelper : ISessionContextHelper
  {
    private const string UserIdKey = "user_id";
    private const string AllAccessKey = "all_access";

    private readonly IStaffUserRepository staffUserRepository;

    public SessionContextHelper(IStaffUserRepository staffUserRepository)
    {
      this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException("staffUserRepository");
    }

    public void SetUserClaims(IDbTransaction transaction, SilhouetteUserInfo userInfo)
    {
      if (transaction == null)
      {
        throw new ArgumentNullException("transaction");
      }

      if (userInfo == null)
      {
        throw new ArgumentNullException("userInfo");
      }

      // Starts from the system-client flag; for a clinical user with a staff id, the repository's
      // answer replaces it, even when that user is also a system client.
      var allAccess = userInfo.IsSystemClient;
      if (userInfo.IsClinicalUser && userInfo.StaffUserId != null)
      {
        allAccess = this.staffUserRepository.HasClinicalAccessToAllUnits(userInfo.StaffUserId.Value);
      }

      SetContextValue(transaction, AllAccessKey, DbType.Boolean, allAccess);
      // A user with no staff id is stored as Guid.Empty rather than null.
      SetContextValue(transaction, UserIdKey, DbType.Guid, userInfo.StaffUserId ?? Guid.Empty);
    }

    private void SetContextValue(IDbTransaction transaction, string key, DbType valueType, object value)
    {
      // Update connection context
      using (var cmd = transaction.Connection.CreateCommand())
      {
        // A command on a connection with a pending transaction must be enlisted in that
        // transaction before it can execute.
        cmd.Transaction = transaction;
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandText = "sp_set_session_context";
        cmd.AddParameterWithValue("@key", DbType.String, key);
        cmd.AddParameterWithValue("@value", valueType, value);

        cmd.ExecuteNonQuery();
      }
    }
  }
}
