/*
 * Reads attribute file rows through link tables: files linked to a patient attribute, files linked
 * to a wound attribute, and orphaned files uploaded no later than a cutoff. An orphaned file is
 * one that no live link in any of three link tables points to. Each query is hand-written SQL over
 * the base class's table name and alias, and each returns the shared select's rows.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;
    using Silhouette.DataAccess.Framework;
    using NodaTime;

    internal class AttributeFile_server_dataAccess : AttributeFile_dataAccess, IAttributeFile_dataAccess
    {
        public AttributeFile_server_dataAccess(IDataAccess connection, IClock clock = null)
            : base(connection, clock)
        { }

        public IReadOnlyList<AttributeFile_rowdata> GetByPatientAttributeId(Guid noteId)
        {
            // Both the file and its link row must be undeleted. Marking the link deleted removes
            // the file from this list even while the file row stays live.
            var standardColumnsSelect = $@"
        SELECT  {tableNameAlias}.*
        FROM    {tableName} {tableNameAlias}
        INNER JOIN  dbo.PatientAttributeAttributeFile paaf ON {tableNameAlias}.id = paaf.attributeFileFk
        WHERE   paaf.patientAttributeFk = @patientAttributeId AND {tableNameAlias}.isDeleted = 0 AND paaf.isDeleted = 0";

            using (IDbCommand command = GetCommand(standardColumnsSelect))
            {
                // The noteId argument is bound as the patient attribute id that the join filters
                // on.
                command.AddParameterWithValue("@patientAttributeId", DbType.Guid, noteId);
                return doSelectQuery(command);
            }
        }

        public IReadOnlyList<AttributeFile_rowdata> GetByWoundAttributeId(Guid noteId)
        {
            var standardColumnsSelect = $@"
        SELECT  {tableNameAlias}.*
        FROM    {tableName} {tableNameAlias}
        INNER JOIN  dbo.WoundAttributeAttributeFile waaf ON {tableNameAlias}.id = waaf.attributeFileFk
        WHERE   waaf.woundAttributeFk = @woundAttributeId AND {tableNameAlias}.isDeleted = 0 AND waaf.isDeleted = 0";

            using (IDbCommand command = GetCommand(standardColumnsSelect))
            {
                command.AddParameterWithValue("@woundAttributeId", DbType.Guid, noteId);
                return doSelectQuery(command);
            }
        }

        public IReadOnlyList<AttributeFile_rowdata> SelectOrphanedAttributeFiles(DateTime olderThanOrEqualToDateTimeUtc)
        {
            // A file counts as orphaned when it is undeleted and has no undeleted wound, patient
            // or message attribute link, since deleted links don't keep it. Example: a file
            // uploaded exactly at the cutoff with only a deleted wound link is returned. Results
            // come newest upload first.
            var standardColumnsSelect = $@"
      SELECT {standardColumns} FROM {tableName} {tableNameAlias}
      WHERE {tableNameAlias}.[isDeleted] = 0
        AND NOT EXISTS (SELECT waaf.id FROM WoundAttributeAttributeFile waaf WHERE waaf.attributeFileFk = {tableNameAlias}.id AND waaf.isDeleted = 0)
        AND NOT EXISTS (SELECT paaf.id FROM PatientAttributeAttributeFile paaf WHERE paaf.attributeFileFk = {tableNameAlias}.id AND paaf.isDeleted = 0)
        AND NOT EXISTS (SELECT maaf.id FROM MessageAttributeAttributeFile maaf WHERE maaf.attributeFileFk = {tableNameAlias}.id AND maaf.isDeleted = 0)
        AND {tableNameAlias}.[uploadedDate] <= @olderThanDateTime
      ORDER BY {tableNameAlias}.[uploadedDate] DESC";

            using (IDbCommand command = GetCommand(standardColumnsSelect))
            {
                // The value is bound as DbType.DateTime and compared with uploadedDate as given,
                // with no time zone conversion in this method.
                command.AddParameterWithValue("@olderThanDateTime", DbType.DateTime, olderThanOrEqualToDateTimeUtc);
                return doSelectQuery(command);
            }
        }
    }
}
