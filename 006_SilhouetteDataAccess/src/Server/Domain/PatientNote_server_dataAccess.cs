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
  /// A processor class to manipulate data held in the 'PatientNote' table.
  /// </summary>
  internal class PatientNote_server_dataAccess : PatientNote_dataAccess, IPatientNote_dataAccess
  {
    /// <summary>
    /// A constructor that takes only a processor as a parameter.
    /// </summary>
    /// <param name="connection">The database connection for this processor to use.</param>
    /// <param name="clock">A clock used to determining system timings.</param> 
    public PatientNote_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock) { }

    /// <summary>
    /// Selects all rows for a given patient 
    /// </summary>
    public IReadOnlyList<PatientNote_rowdata> SelectByPatient(Guid patientId)
    {
      // Deleted notes are excluded; the patient filter uses the table alias so it stays
      // unambiguous next to any joins in the standard select.
      string sql = GetStandardSelect(false, tableNameAlias + ".patientFk = @PatientId");

      using (IDbCommand cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@PatientId", DbType.Guid, patientId);
        return doSelectQuery(cmd);
      }
    }

    /// <summary>
    /// Selects the row for a given patient and assessmentType 
    /// </summary>
    public PatientNote_rowdata SelectByPatientAndAssessmentType(Guid patientId, Guid assessmentTypeId)
    {
      // The atv alias comes from the joins in GetStandardSelect; the filter fails if that select
      // stops joining AssessmentTypeVersion as atv.
      string sql = GetStandardSelect(false, tableNameAlias + ".patientFk = @PatientId AND atv.AssessmentTypeFk = @AssessmentTypeId");

      using (IDbCommand cmd = GetCommand(sql))
      {
        cmd.AddParameterWithValue("@PatientId", DbType.Guid, patientId);
        cmd.AddParameterWithValue("@AssessmentTypeId", DbType.Guid, assessmentTypeId);
        // A single row is expected per patient and assessment type; with more matches only one
        // comes back.
        return doSelectOneQuery(cmd);
      }
    }
  }
}
