using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.Common;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for SoftwareVersion
  /// Implements ISoftwareVersion_dataAccess
  /// </summary>
  internal partial class SoftwareVersion_server_dataAccess : SoftwareVersion_dataAccess, ISoftwareVersion_dataAccess
  {
    /// <summary>
    /// The SoftwareVersion_server_dataAccess constructor.
    /// </summary>
    /// <param name="dataAccess">The data access layer through which DB operations can be performed on the SoftwareVersion entity.</param>
    public SoftwareVersion_server_dataAccess(IDataAccess dataAccess) : base(dataAccess)
    {
    }

    /// <summary>
    /// Selects a subset of rows based on a start and end row.
    /// </summary>
    /// <param name="deviceType">The device type.</param>
    /// <param name="startRow">The start row.</param>
    /// <param name="endRow">The end row.</param>
    /// <returns>
    /// A list of software version rows.
    /// </returns>
    public List<SoftwareVersion_rowdata> SelectSubsetFromAll(DeviceType deviceType, Int32 startRow, Int32 endRow)
    {
      // The device type is written into the SQL as its integer value, not sent as a parameter.
      // Renumbering the DeviceType enum would change which rows match.
      string deviceTypeCondition = string.Format("deviceType = {0}", (int)deviceType);
      // The ordering from GetGeneralOrderByString decides which rows fall between startRow and
      // endRow. Paging is only stable while that ordering is deterministic.
      string preparedCommand = GetPaginateSql(
        GetStandardSelect(false, deviceTypeCondition), 
        String.Empty, 
        GetGeneralOrderByString(),
        tableNameAlias, 
        startRow, 
        endRow);

      using (SqlCommand command = new SqlCommand(preparedCommand))
      {
        return doSelectQuery(command);
      }
    }
  }
}
