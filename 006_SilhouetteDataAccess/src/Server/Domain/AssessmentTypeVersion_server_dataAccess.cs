/*
 * Looks up assessment type versions by composite id, by version type, by assessment type, by
 * report template, and as the latest published version of each assessment type. Every query builds
 * on the base class's standard select except the latest-version query, which adds a grouped
 * subquery join through the custom select. Single-row lookups go through doSelectOneQuery and list
 * lookups through doSelectQuery.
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

    internal class AssessmentTypeVersion_server_dataAccess : AssessmentTypeVersion_dataAccess, IAssessmentTypeVersion_dataAccess
    {
        public AssessmentTypeVersion_server_dataAccess(IDataAccess connection, IClock clock = null)
            : base(connection, clock)
        { }

        public AssessmentTypeVersion_rowdata Select(AssessmentTypeVersionId assessmentTypeVersionId, bool includeDeleted)
        {
            // A version is identified by the pair of assessment type and definition version, so
            // both columns are matched and the two parts of the id are bound separately.
            string condition = $@"{tableNameAlias}.assessmentTypeFk = @AssessmentTypeId AND {tableNameAlias}.definitionVersion = @DefinitionVersion";
            string commandText = GetStandardSelect(includeDeleted, condition);

            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("@AssessmentTypeId", DbType.Guid, assessmentTypeVersionId.AssessmentTypeId);
                command.AddParameterWithValue("@DefinitionVersion", DbType.Int32, assessmentTypeVersionId.DefinitionVersion);
                return doSelectOneQuery(command);
            }
        }

        public AssessmentTypeVersion_rowdata GetForVersionType(Guid assessmentTypeId, AssessmentTypeVersionType versionType)
        {
            // Only Active and Draft are accepted. Any other value throws InvalidOperationException
            // before any SQL is built.
            if(versionType != AssessmentTypeVersionType.Active && versionType != AssessmentTypeVersionType.Draft)
            {
                throw new System.InvalidOperationException("Must be Active or Draft");
            }

            // The enum's integer value is written straight into the SQL text from a cast. The
            // assessment type id is bound as a parameter.
            string commandText = GetStandardSelect(false, $"assessmentTypeFk = @AssessmentTypeId AND versionType = {(int)versionType}");
            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("AssessmentTypeId", DbType.Guid, assessmentTypeId);
                return doSelectOneQuery(command);
            }
        }

        public System.Collections.Generic.IReadOnlyList<AssessmentTypeVersion_rowdata> GetAllForVersionType(AssessmentTypeVersionType versionType)
        {
            // Passes false for includeDeleted and binds no parameters, so matching rows come back
            // across all assessment types.
            string commandText = GetStandardSelect(false, $"versionType = {(int)versionType}");
            using (IDbCommand command = GetCommand(commandText))
            {
                return doSelectQuery(command);
            }
        }

        public IReadOnlyList<AssessmentTypeVersion_rowdata> GetByAssessmentType(Guid assessmentTypeId)
        {
            var commandText = GetStandardSelect(false,"assessmentTypeFk = @AssessmentTypeId");
            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("AssessmentTypeId", DbType.Guid, assessmentTypeId);
                return doSelectQuery(command);
            }
        }

        public IReadOnlyList<AssessmentTypeVersion_rowdata> GetLatestPublishedAssessmentTypeVersions()
        {
            // The subquery takes, for each assessmentTypeFk, the highest definitionVersion among
            // undeleted rows whose versionType is below 3. The join keeps only the outer row with
            // that pair. Example: with versions 1, 2 and 3, where version 3 has versionType 3 or
            // more, version 2 is returned.
            var join = $"inner join (select atv1.assessmentTypeFk, max(atv1.definitionVersion) as definitionVersion from AssessmentTypeVersion atv1 where atv1.versionType < 3 and atv1.isdeleted = 0 group by assessmentTypeFk) LatestVersion on LatestVersion.assessmentTypeFk = {tableNameAlias}.assessmentTypeFk and LatestVersion.definitionVersion = {tableNameAlias}.definitionVersion";
            // Passes the join with a null condition, so the join alone decides which rows are
            // kept.
            var commandText = GetCustomStandardSelect(false, null, join);

            using (IDbCommand command = GetCommand(commandText))
            {
                return doSelectQuery(command);
            }
        }

        public IReadOnlyList<AssessmentTypeVersion_rowdata> GetByReportTemplate(Guid reportTemplateId)
        {
            // Matches on reportTemplateFk alone, so versions from any assessment type that use the
            // template are returned.
            var commandText = GetStandardSelect(false, $"reportTemplateFk = @ReportTemplateFk");
            using (IDbCommand command = GetCommand(commandText))
            {
                command.AddParameterWithValue("ReportTemplateFk", DbType.Guid, reportTemplateId);
                return doSelectQuery(command);
            }
        }
    }
}
