using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// Provides data access methods for SurfaceModelVersion
  /// Implements ISurfaceModelVersion_dataAccess
  /// </summary>
  internal partial class SurfaceModelVersion_server_dataAccess : SurfaceModelVersion_dataAccess, ISurfaceModelVersion_dataAccess
  {
    /// <summary>
    /// The SurfaceModelVersion_server_dataAccess constructor.
    /// </summary>
    /// <param name="connection">The data access layer through which DB operations can be performed on the SurfaceModelVersion entity.</param>
    public SurfaceModelVersion_server_dataAccess(IDataAccess connection) : base(connection)
    {
    }

    /// <summary>
    /// The select all excluding deleted ones.    
    /// </summary>
    public IList<SurfaceModelVersion_rowdata> SelectAll()
    {
      // The newest version number comes first, using the override below.
      string preparedCommand = GetStandardSelect(false, string.Empty) + " " + GetGeneralOrderByString();

      using (IDbCommand command = GetCommand(preparedCommand))
      {
        return doSelectQuery(command);
      }
    }   

    /// <summary>
    /// Selects the latest Surface Model Version
    /// </summary>
    /// <returns></returns>
    public SurfaceModelVersion_rowdata SelectLatest()
    {
        // TOP 1 with descending versionNumber gives the highest live version. An empty table gives
        // null.
        string preparedCommand = GetBasicTopSelect(false, string.Empty, "1") + " " + GetGeneralOrderByString();
        using (IDbCommand command = GetCommand(preparedCommand))
        {
            return doSelectOneQuery(command);
        }
    }
    
    /// <summary>
    /// Select a surface model version by its version number, by default only returning not deleted SurfaceModelVersion.
    /// </summary>
    /// <param name="version">Version number to find</param>
    /// <param name="includeDeleted">Include the deleted (isDeleted = 1) SurfaceModelVersion</param>
    /// <returns>The matching record</returns>
    public SurfaceModelVersion_rowdata SelectByVersion(int version, bool includeDeleted = false)
    {
        // First ensure that any present undeleted version is attempted first,
        // as there will be duplicates in the database if the version has been
        // created multiple times, probably due to verification sync issues.
        string preparedCommand = GetStandardSelect(includeDeleted, tableNameAlias + ".[versionNumber] = @versionNumber")
            + " ORDER BY isDeleted ASC";

        using (IDbCommand command = GetCommand(preparedCommand))
        {
            command.AddParameterWithValue("@versionNumber", DbType.Int32, version);
            return doSelectOneQuery(command);
        }
    }
    
    /// <summary>
    /// This override also sets the order used by SelectAll and SelectLatest, which is highest
    /// version first.
    /// </summary>
    protected override string GetGeneralOrderByString()
    {
        return " order by versionNumber desc ";
    }
  }
}
