using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Claims;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for StaffUser
  /// </summary>
  internal partial class StaffUser_server_dataAccess : StaffUser_dataAccess
  {
    /// <summary>
    /// The StaffUser_server_dataAccess constructor.
    /// </summary>
    /// <param name="dataAccess">The data access layer through which DB operations can be performed on the StaffUser entity.</param>
    public StaffUser_server_dataAccess(IDataAccess dataAccess) : base(dataAccess)
    {
    }

    /// <summary>
    /// Overrides the implementation of SelectAllVisibleToCurrentUser
    /// </summary>
    /// <param name="prefix">The prefix.</param>
    /// <param name="statusFilter">The status filter.</param>
    /// <param name="groupFilter">The group filter.</param>
    /// <param name="accessGroupFilter">The access group filter.</param>
    /// <param name="emailRecipientGroupId">The recipient group id for finding out the course status</param>
    /// <param name="includeHomeUsers">If true, include home-users else staff</param>
    /// <param name="isConnect">Computer type is Connect</param>
    /// <param name="fetch">The fetch (number of items from offset start point)</param>
    /// <param name="offset">The offset (start point)</param>
    /// <param name="rowCount">The total row count (disregarding fetch and offset parameters)</param>
    /// <returns></returns>
    public override List<StaffUserDetails> SelectAllVisibleToCurrentUser(string prefix, StaffUserStatusFilter statusFilter, Guid? groupFilter, Guid? accessGroupFilter, QueryParameter<Guid> emailRecipientGroupId, bool includeHomeUsers, bool isConnect, int fetch, int offset, out int rowCount)
    {
      if (ClaimsPrincipal.Current.IsHomeUser())
      {
        rowCount = 0;
        return new List<StaffUserDetails>();
      }

      // The count query uses the same filters with no ordering or paging. rowCount is therefore
      // the total across all pages. DISTINCT keeps users who match through several joins from
      // being counted twice.
      string preparedCommandCount = GenerateSelectAllVisibleToCurrentUserQuery(prefix, statusFilter, groupFilter, accessGroupFilter, emailRecipientGroupId, includeHomeUsers, isConnect, "COUNT(DISTINCT su.id)", string.Empty);

      // OFFSET/FETCH depends on StaffUserDetailOrderBy being present in this query. DISTINCT must
      // match the count query so that the page totals agree with rowCount.
      string preparedCommand = GenerateSelectAllVisibleToCurrentUserQuery(prefix, statusFilter, groupFilter, accessGroupFilter, emailRecipientGroupId, includeHomeUsers, isConnect, "DISTINCT " + StaffUserDetailColumns, StaffUserDetailOrderBy)
        + " OFFSET @offset ROWS FETCH NEXT @fetch ROWS ONLY";

      using (IDbCommand command = GetCommand())
      {
        // A trailing '%' turns the prefix into a starts-with match. With a null or empty prefix,
        // every name matches.
        command.AddParameterWithValue("@prefix", DbType.String, prefix + '%');
        command.CommandText = preparedCommandCount;
        rowCount = (int)DoScalarQuery(command);
      }

      // A new command is used because parameters cannot be added twice to the same command. The
      // prefix has to be added again here.
      using (IDbCommand command = GetCommand())
      {
        command.AddParameterWithValue("@prefix", DbType.String, prefix + '%');
        command.AddParameterWithValue("@fetch", DbType.Int32, fetch);
        command.AddParameterWithValue("@offset", DbType.Int32, offset);
        command.CommandText = preparedCommand;
        return doSelectQuery<StaffUserDetails>(command, StaffUserDetailsDataReader);
      }
    }
  }
}
