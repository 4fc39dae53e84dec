/*
 * Reads and writes PatientNote rows, and widens the standard select with two columns from the
 * joined AssessmentTypeVersion row. GetStandardSelect builds that join. ReadRows reads the note's
 * own columns, then uses ReadRowOrdinals and ReadAdditionalProperties to fill DefinitionVersion
 * and AssessmentTypeId when those columns are in the result. Because the two extra columns are
 * optional, ReadRows also accepts results that hold only PatientNote columns. insert and update
 * stamp serverChangeDate from the clock and write only the note's own columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class PatientNote_dataAccess
        : DataAccessBase<PatientNote_rowdata>
    {
      /// <summary>
      /// Result column names of the joined extras. ReadAdditionalProperties switches on them, so
      /// they must match the names selected in GetCustomStandardSelect.
      /// </summary>
      private const String ColumnNameDefinitionVersion = "definitionVersion";
      private const String ColumnNameAssessmentTypeFk = "assessmentTypeFk";
      private readonly NodaTime.IClock clock;

      /// <summary>
      /// Chooses between the joined select and the base one, and starts as true.
      /// </summary>
      private Boolean useCustomStandardSelect = true;

      protected override string GetStandardSelect(bool returnDeletedRows, string whereClause)
      {
        if (!useCustomStandardSelect)
        {
          return base.GetStandardSelect(returnDeletedRows, whereClause);  
        }

        return GetCustomStandardSelect(returnDeletedRows, whereClause);
      }

      private string GetCustomStandardSelect(bool returnDeletedRows, string whereClause)
      {
        StringBuilder result = new StringBuilder();
        result.AppendFormat("SELECT {0}, atv.definitionVersion, atv.assessmentTypeFk FROM {1} {2}", standardColumns, tableName, tableNameAlias);
        // This is an inner join that also requires atv.isDeleted = 0, so a note whose version row
        // is missing or deleted is left out even when returnDeletedRows is true.
        result.AppendFormat(" INNER JOIN AssessmentTypeVersion atv on atv.id = {0}.assessmentTypeVersionFk AND atv.isDeleted = 0", tableNameAlias);
        if (!string.IsNullOrEmpty(whereClause))
        {
          // The clause is appended as given. Because atv also has id and isDeleted columns, those
          // names need the [pn] or atv prefix. A clause that uses OR needs its own parentheses so
          // the isDeleted test below applies to all of it.
          result.Append(" WHERE " + whereClause);
        }
        else
        {
          // Gives the isDeleted test something to follow with AND when no clause is passed. For
          // example, (false, null) ends in WHERE 1=1 AND [pn].isDeleted = 0.
          result.Append(" WHERE 1=1");
        }
        if (!returnDeletedRows)
        {
          result.AppendFormat(" AND {0}.isDeleted = 0", tableNameAlias);
        }
        return result.ToString();
      }

      public PatientNote_dataAccess(IDataAccess dataAccess, NodaTime.IClock clock = null)
            : base(dataAccess)
        {
            this.clock = clock ?? NodaTime.SystemClock.Instance;
        }

        /// <summary>
        /// Stamps serverChangeDate onto the caller's row and inserts only PatientNote's own
        /// columns. modSyncState is left to the table.
        /// </summary>
        public void insert(PatientNote_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            String sql = @"insert [PatientNote] (id, [patientFk], [assessmentTypeVersionFk], [serverChangeDate], [isDeleted]) values(@id, @patientFk, @assessmentTypeVersionFk, @serverChangeDate, @isDeleted)";
            using (IDbCommand command = GetCommand(sql))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                DoQuery(command);
            }
        }

        public void update(PatientNote_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            String sql = @"update [PatientNote] set [patientFk] = @patientFk, [assessmentTypeVersionFk] = @assessmentTypeVersionFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
            using (IDbCommand command = GetCommand(sql))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk));
                command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
                // A row still New keeps New, and any other state is written as Changed.
                command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState != (Int32)ModSyncState.New) ? (Int32)ModSyncState.Changed : (Int32)ModSyncState.New);
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                DoQuery(command);
            }
        }

        protected override List<PatientNote_rowdata> ReadRows(IDataReader reader)
        {
            List<PatientNote_rowdata> result = new List<PatientNote_rowdata>();
            int ordinal_id = reader.GetOrdinal("id");
            int ordinal_patientFk = reader.GetOrdinal("patientFk");
            int ordinal_assessmentTypeVersionFk = reader.GetOrdinal("assessmentTypeVersionFk");
            int ordinal_modSyncState = reader.GetOrdinal("modSyncState");
            int ordinal_serverChangeDate = reader.GetOrdinal("serverChangeDate");
            int ordinal_isDeleted = reader.GetOrdinal("isDeleted");
            List<Tuple<String, Int32>> ordinals = new List<Tuple<string, int>>();
            // Runs once, after the required ordinals and before the loop. An empty list means the
            // extra properties are skipped for every row.
            ReadRowOrdinals(reader, ordinals);
            while (reader.Read())
            {
                Guid _id = reader.GetGuid(ordinal_id);
                Int32 sync = reader.GetInt32(ordinal_modSyncState);
                NodaTime.Instant serverChangeDate = reader.GetDateTime(ordinal_serverChangeDate).ToInstantFromUtc();
                Boolean _isDeleted = reader.GetBoolean(ordinal_isDeleted);
                PatientNote_rowdata row = new PatientNote_rowdata(_id, sync, serverChangeDate);
                row.patientFk = reader.GetGuid(ordinal_patientFk);
                row.assessmentTypeVersionFk = reader.GetGuid(ordinal_assessmentTypeVersionFk);
                row.isDeleted = reader.GetBoolean(ordinal_isDeleted);

                ReadAdditionalProperties(reader, row, ordinals);

                result.Add(row);
            }

            return result;
        }

        /// <summary>
        /// Records both extra columns or neither. If either lookup throws IndexOutOfRangeException
        /// the list is cleared, so a result with definitionVersion but no assessmentTypeFk fills
        /// neither property.
        /// </summary>
        private void ReadRowOrdinals(IDataReader reader, List<Tuple<String, Int32>> ordinalList)
        {
          try
          {
            ordinalList.Add(DataUtil.GetOrdinal(reader, ColumnNameDefinitionVersion));
            ordinalList.Add(DataUtil.GetOrdinal(reader, ColumnNameAssessmentTypeFk));
          }
          catch (IndexOutOfRangeException)
          {
            ordinalList.Clear();
          }
        }

        /// <summary>
        /// Reads each recorded extra column at its stored ordinal, and names with no case are
        /// skipped. The values are read with no DBNull check, so the columns must hold values.
        /// </summary>
        private void ReadAdditionalProperties(IDataReader reader, PatientNote_rowdata row, List<Tuple<String, Int32>> ordinalList)
        {
          foreach (var tuple in ordinalList)
          {
            switch (tuple.Item1)
            {
              case ColumnNameDefinitionVersion:
                row.DefinitionVersion = reader.GetInt32(tuple.Item2);
                break;
              case ColumnNameAssessmentTypeFk:
                row.AssessmentTypeId = reader.GetGuid(tuple.Item2);
                break;
              default:
                continue;
            }
          }
        }

        protected override string tableName
        {
            get
            {
                return "[PatientNote]";
            }
        }

        protected override string tableNameAlias
        {
            get
            {
                return "[pn]";
            }
        }

        protected override string standardColumns
        {
            get
            {
                // Lists only the note's own columns; GetCustomStandardSelect appends the two atv
                // columns after these.
                return " [pn].[id], [pn].[patientFk], [pn].[assessmentTypeVersionFk], [pn].[modSyncState], [pn].[serverChangeDate], [pn].[isDeleted] ";
            }
        }

        protected override Boolean isSoftDelete
        {
            get
            {
                return true;
            }
        }
    }
}
