/*
 * Maps rows of the PatientAttributeAttributeFile table, which pairs a patientAttributeFk with an
 * attributeFileFk, to PatientAttributeAttributeFile_rowdata objects. insert and update first
 * overwrite the row's serverChangeDate with the injected clock's current instant, then run
 * parameterised SQL. ReadRows turns reader rows into objects for the base class's queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    /// <summary> Class that carries out database access on the PatientAttributeAttributeFile table. </summary>
    [SuppressMessage("ReSharper", "UseNameofExpression")]
    internal abstract class PatientAttributeAttributeFile_dataAccess : DataAccessBase<PatientAttributeAttributeFile_rowdata>
    {
        /// <summary>
        /// Supplies the serverChangeDate stamps. It is set once in the constructor.
        /// </summary>
        private readonly IClock clock;

        #region stored proc

        public PatientAttributeAttributeFile_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            // Uses the NodaTime system clock unless a caller passes one in.
            this.clock = clock ?? SystemClock.Instance;
        }

        #endregion

        #region insert

        public void insert(PatientAttributeAttributeFile_rowdata row)
        {
            // set serverchangedate
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // The insert omits modSyncState, so only update sets that column explicitly.
            const string query = @"insert [PatientAttributeAttributeFile] (id, [patientAttributeFk], [attributeFileFk], [isDeleted], [serverChangeDate]) values(@id, @patientAttributeFk, @attributeFileFk, @isDeleted, @serverChangeDate)";
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@patientAttributeFk", DbType.Guid, nullForNothing(row.patientAttributeFk));
                cmd.AddParameterWithValue("@attributeFileFk", DbType.Guid, nullForNothing(row.attributeFileFk));
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                // The stamp set just above is what gets stored, converted to a UTC DateTime.
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(cmd);
            }

        }
        #endregion

        #region update

        /// <summary>
        /// Overwrites both foreign keys, isDeleted, modSyncState and serverChangeDate on the row
        /// with row.id. If no row has that id, the statement matches nothing.
        /// </summary>
        public void update(PatientAttributeAttributeFile_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            const string query = @"update [PatientAttributeAttributeFile] set [patientAttributeFk] = @patientAttributeFk, [attributeFileFk] = @attributeFileFk, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate  where id = @id";
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@patientAttributeFk", DbType.Guid, nullForNothing(row.patientAttributeFk));
                cmd.AddParameterWithValue("@attributeFileFk", DbType.Guid, nullForNothing(row.attributeFileFk));
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                // Collapses modSyncState to 1 or 2. For example, 0 or 5 is written as 1, and 2 is
                // written as 2.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                DoQuery(cmd);
            }

        }
        #endregion

        #region ReadRows

        /// <summary>
        /// Reads each row into a PatientAttributeAttributeFile_rowdata. Column positions are
        /// resolved by name before the loop, and an empty reader yields an empty list.
        /// </summary>
        protected override List<PatientAttributeAttributeFile_rowdata> ReadRows(IDataReader reader)
        {
            var items = new List<PatientAttributeAttributeFile_rowdata>();
            var idColumn = reader.GetOrdinal("id");
            var patientAttributeFkColumn = reader.GetOrdinal("patientAttributeFk");
            var attributeFileFkColumn = reader.GetOrdinal("attributeFileFk");
            var isDeletedColumn = reader.GetOrdinal("isDeleted");
            var modSyncStateColumn = reader.GetOrdinal("modSyncState");
            var serverChangeDateColumn = reader.GetOrdinal("serverChangeDate");
            while (reader.Read())
            {
                var id = reader.GetGuid(idColumn);
                var modSyncState = reader.GetInt32(modSyncStateColumn);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateColumn));
                var o = new PatientAttributeAttributeFile_rowdata(id, modSyncState, serverChangeDate);
                // Both foreign keys and isDeleted are read with no IsDBNull check, so these
                // columns are expected to be non-NULL.
                o.patientAttributeFk = reader.GetGuid(patientAttributeFkColumn);
                o.attributeFileFk = reader.GetGuid(attributeFileFkColumn);
                o.isDeleted = reader.GetBoolean(isDeletedColumn);
                items.Add(o);
            }
            return items;
        }
        #endregion

        #region 

        protected override string tableName => "[PatientAttributeAttributeFile]";
        /// <summary>
        /// This alias must match the [paaf] prefix in standardColumns.
        /// </summary>
        protected override string tableNameAlias => "[paaf]";

        protected override string standardColumns => " [paaf].[id], [paaf].[patientAttributeFk], [paaf].[attributeFileFk], [paaf].[isDeleted], [paaf].[modSyncState], [paaf].[serverChangeDate] ";

        /// <summary>
        /// Declares soft deletion to the base class, which fits the isDeleted column this table
        /// carries.
        /// </summary>
        protected override bool isSoftDelete => true;
        #endregion
    }
}
