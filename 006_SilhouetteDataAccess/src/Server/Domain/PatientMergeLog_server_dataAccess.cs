using System;
using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
  /// <summary>
  /// A processor class to manipulate data held in the 'PatientMergeLog' table.
  /// </summary>
  internal class PatientMergeLog_server_dataAccess : PatientMergeLog_dataAccess, IPatientMergeLog_dataAccess
  {
    /// <summary>
    /// A constructor that takes only a processor as a parameter.
    /// </summary>
    /// <param name="connection">The database connection for this processor to use.</param>
    public PatientMergeLog_server_dataAccess(IDataAccess connection)
      : base(connection)
    {
    }

    /// <summary>
    /// Selects data held in the 'PatientMergeLog' table based on a 'sourcePatientFk' value.
    /// </summary>
    /// <param name="sourcePatientId">The value to match against the 'sourcePatientFk' column.</param>
    /// <returns>An instance of the 'PatientMergeLog_rowdata' class.</returns>
    public PatientMergeLog_rowdata SelectBySourcePatientId(Guid sourcePatientId)
    {
      // Deleted log rows are excluded by the false argument to GetStandardSelect.
      string sql = this.GetStandardSelect(false, "sourcePatientFk = @sourcePatientId");

      using (IDbCommand cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@sourcePatientId", DbType.Guid, sourcePatientId);
        // Only one row is read, so if several merges share a source patient only one of them is
        // returned.
        PatientMergeLog_rowdata retval = doSelectOneQuery(cmd);

        return retval;
      }
    }
  }
}
