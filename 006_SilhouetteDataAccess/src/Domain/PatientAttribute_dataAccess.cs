/*
 * Reads and writes the PatientAttribute table as PatientAttribute_rowdata. An attribute reaches a
 * patient only through patientNoteFk, so the patient lookups join or subquery PatientNote.
 * GetPatientAttributes also narrows the result to attribute types whose attribute set is linked to
 * a given assessment type version. The hand-written queries select pa.*, and ReadRows reads
 * columns by name, so the table must keep all seven columns it looks up. insert and update stamp
 * serverChangeDate from the clock before writing, and update moves modSyncState to Changed unless
 * the row is still New.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    internal abstract class PatientAttribute_dataAccess
        : DataAccessBase<PatientAttribute_rowdata>
    {
        /// <summary>
        /// Assigned in the constructor and used only to stamp serverChangeDate.
        /// </summary>
        private readonly NodaTime.IClock clock;

        /// <summary>
        /// Returns the non-deleted attributes on the patient's non-deleted notes. The inner join
        /// drops attributes whose patientNoteFk is null, because they link to no patient.
        /// </summary>
        public List<PatientAttribute_rowdata> SelectByPatient(Guid patientFk)
        {
          // pa.* limits the result to PatientAttribute's own columns, which ReadRows reads by
          // name.
          String sql = @"
          SELECT pa.* FROM PatientAttribute pa
          INNER JOIN PatientNote pn on pn.id = pa.patientNoteFk AND pn.isDeleted = 0
          WHERE pn.patientFk = @patientId
          AND pa.isDeleted = 0";
          using (IDbCommand command = GetCommand(sql))
          {
            command.AddParameterWithValue("@patientId", DbType.Guid, patientFk);

            return doSelectQuery(command);
          }
        }
      
      /// <summary>
      /// An attribute is returned only when its note belongs to the patient and its type's
      /// attribute set is linked to the given version through AttributeSetAssessmentTypeVersion,
      /// with no row on that chain deleted. For example, an attribute whose type is in set S comes
      /// back for version V only when a live link row pairs S with V.
      /// </summary>
      public List<PatientAttribute_rowdata> GetPatientAttributes(Guid patientFk, Guid assessmentTypeVersionId)
        {
          String sql = @"
          SELECT pa.* FROM PatientAttribute pa
          INNER JOIN PatientNote pn on pn.id = pa.patientNoteFk
          INNER JOIN AttributeType at on at.id = pa.attributeTypeFk
          INNER JOIN AttributeSet ats on ats.id = at.attributeSetFk
          INNER JOIN AttributeSetAssessmentTypeVersion asatv on asatv.attributeSetFk = ats.id
          WHERE asatv.assessmentTypeVersionFk = @assessmentTypeVersionId AND pn.patientFk = @patientId
          AND pa.isDeleted = 0 AND at.isDeleted = 0 AND asatv.isDeleted = 0 AND ats.isDeleted = 0 AND pn.isDeleted = 0
          ";
          using (IDbCommand command = GetCommand(sql))
          {
            command.AddParameterWithValue("@assessmentTypeVersionId", DbType.Guid, assessmentTypeVersionId);
            command.AddParameterWithValue("@patientId", DbType.Guid, patientFk);

            return doSelectQuery(command);
          }
        }

        /// <summary>
        /// patientNoteFk is left unqualified and resolves against the standard select's table. The
        /// false argument is the returnDeletedRows flag.
        /// </summary>
        public List<PatientAttribute_rowdata> SelectByPatientNote(Guid patientNoteId)
        {
          String sql = GetStandardSelect(false, "patientNoteFk = @PatientNoteId");
          using (IDbCommand command = GetCommand(sql))
          {
            command.AddParameterWithValue("@PatientNoteId", DbType.Guid, patientNoteId);

            return doSelectQuery(command);
          }
        }

        /// <summary>
        /// Matches one attribute type and an exact value. When excludedPatientId is null, no
        /// patient filter is added. The method is virtual, so a subclass can replace the lookup.
        /// </summary>
        public virtual List<PatientAttribute_rowdata> SelectByAttributeTypeAndValue(Guid attributeTypeId, String value, Guid? excludedPatientId)
        {
          String whereClause = "attributeTypeFk = @attributeTypeId AND value = @value";
          if (excludedPatientId.HasValue)
          {
            // The table links to a patient only through patientNoteFk, so the patient is matched
            // via PatientNote. Rows without a note belong to no patient and are kept.
            whereClause += " AND (patientNoteFk IS NULL OR patientNoteFk NOT IN (SELECT id FROM PatientNote WHERE patientFk = @excludedPatientId))";
          }
          String sql = GetStandardSelect(false, whereClause);
          using (IDbCommand command = GetCommand(sql))
          {
            // The parameter is added under the same test that put its placeholder into the clause,
            // so the two checks must stay in step.
            if (excludedPatientId.HasValue)
            {
              command.AddParameterWithValue("@excludedPatientId", DbType.Guid, excludedPatientId);
            }

            command.AddParameterWithValue("@attributeTypeId", DbType.Guid, attributeTypeId);
            command.AddParameterWithValue("@value", DbType.String, value);

            return doSelectQuery(command);
          }
        }

        /// <summary>
        /// Builds one DuplicatePatientAttribute per row from a result that has patientFk and
        /// attributeTypeFk columns. Other columns are ignored, and a missing one makes GetOrdinal
        /// throw before any row is read.
        /// </summary>
        private static List<DuplicatePatientAttribute> ReadDuplicates(IDataReader reader)
        {
          List<DuplicatePatientAttribute> result = new List<DuplicatePatientAttribute>();
          int ordinal_patientFk = reader.GetOrdinal("patientFk");
          int ordinal_attributeTypeFk = reader.GetOrdinal("attributeTypeFk");
          while (reader.Read())
          {
            DuplicatePatientAttribute duplicatePatientAttribute = new DuplicatePatientAttribute
            {
              PatientId = reader.GetGuid(ordinal_patientFk), 
              AttributeTypeId = reader.GetGuid(ordinal_attributeTypeFk)
            };
            result.Add(duplicatePatientAttribute);
          }
          return result;
        }

        /// <summary>
        /// Holds one patient id and one attribute type id, filled per row by ReadDuplicates.
        /// </summary>
        private sealed class DuplicatePatientAttribute
        {
            public Guid AttributeTypeId { get; set; }

            public Guid PatientId { get; set; }
        }

        public PatientAttribute_dataAccess(IDataAccess dataAccess, NodaTime.IClock clock = null)
            : base(dataAccess)
        {
            this.clock = clock ?? NodaTime.SystemClock.Instance;
        }
        
        /// <summary>
        /// Stamps serverChangeDate onto the caller's row before inserting. modSyncState is not
        /// written, so the table's default applies.
        /// </summary>
        public void insert(PatientAttribute_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            String sql = @"insert [PatientAttribute] (id, [attributeTypeFk], [value], [serverChangeDate], [isDeleted], [patientNoteFk]) values(@id, @attributeTypeFk, @value, @serverChangeDate, @isDeleted, @patientNoteFk)";
            using (IDbCommand command = GetCommand(sql))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
                command.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
                // Stored as UTC, and ReadRows converts it back with ToInstantFromUtc.
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@patientNoteFk", DbType.Guid, nullForNothing(row.patientNoteFk));
                DoQuery(command);
            }
        }

        public void update(PatientAttribute_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            String sql = @"update [PatientAttribute] set [attributeTypeFk] = @attributeTypeFk, [value] = @value, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [patientNoteFk] = @patientNoteFk  where id = @id";
            using (IDbCommand command = GetCommand(sql))
            {
                command.AddParameterWithValue("@id", DbType.Guid, row.id);
                command.AddParameterWithValue("@attributeTypeFk", DbType.Guid, nullForNothing(row.attributeTypeFk));
                command.AddParameterWithValue("@value", DbType.String, nullForNothing(row.value));
                // A row still New keeps New, and every other state is written as Changed.
                command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState != (Int32)ModSyncState.New) ? (Int32)ModSyncState.Changed : (Int32)ModSyncState.New);
                command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                command.AddParameterWithValue("@patientNoteFk", DbType.Guid, nullForNothing(row.patientNoteFk));
                DoQuery(command);
            }
        }

        /// <summary>
        /// patientNoteFk is the only column checked for DBNull, so a note-less attribute reads back
        /// with a null key. attributeTypeFk, value and isDeleted are read directly and must hold
        /// values in each row.
        /// </summary>
        protected override List<PatientAttribute_rowdata> ReadRows(IDataReader reader)
        {
            List<PatientAttribute_rowdata> result = new List<PatientAttribute_rowdata>();
            int ordinal_id = reader.GetOrdinal("id");
            int ordinal_attributeTypeFk = reader.GetOrdinal("attributeTypeFk");
            int ordinal_value = reader.GetOrdinal("value");
            int ordinal_modSyncState = reader.GetOrdinal("modSyncState");
            int ordinal_serverChangeDate = reader.GetOrdinal("serverChangeDate");
            int ordinal_isDeleted = reader.GetOrdinal("isDeleted");
            int ordinal_patientNoteFk = reader.GetOrdinal("patientNoteFk");
            List<Tuple<String, Int32>> ordinals = new List<Tuple<string, int>>();
            while (reader.Read())
            {
                Guid _id = reader.GetGuid(ordinal_id);
                Int32 sync = reader.GetInt32(ordinal_modSyncState);
                NodaTime.Instant serverChangeDate = reader.GetDateTime(ordinal_serverChangeDate).ToInstantFromUtc();
                Boolean _isDeleted = reader.GetBoolean(ordinal_isDeleted);
                PatientAttribute_rowdata row = new PatientAttribute_rowdata(_id, sync, serverChangeDate);
                row.attributeTypeFk = reader.GetGuid(ordinal_attributeTypeFk);
                row.value = reader.GetString(ordinal_value);
                row.isDeleted = reader.GetBoolean(ordinal_isDeleted);
                if (reader.IsDBNull(ordinal_patientNoteFk))
                {
                    row.patientNoteFk = null;
                }
                else
                {
                    row.patientNoteFk = reader.GetGuid(ordinal_patientNoteFk);
                }
                result.Add(row);
            }
            return result;
        }

        protected override string tableName
        {
            get
            {
                return "[PatientAttribute]";
            }
        }

        protected override string tableNameAlias
        {
            get
            {
                return "[pa]";
            }
        }

        protected override string standardColumns
        {
            get
            {
                // Each name is prefixed with the alias from tableNameAlias and is one that
                // ReadRows looks up, so these members change together.
                return " [pa].[id], [pa].[attributeTypeFk], [pa].[value], [pa].[modSyncState], [pa].[serverChangeDate], [pa].[isDeleted], [pa].[patientNoteFk] ";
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
