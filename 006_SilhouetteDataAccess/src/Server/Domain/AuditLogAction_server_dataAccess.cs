/*
 * Provides the server-side counts and lookups over audit log actions that feed metrics. Each count
 * method assembles its SQL text from the shared join and WHERE builders, then runs it through one
 * helper that binds the action and the UTC date range. The joins and the WHERE clause have to
 * agree on aliases: a filter that mentions ic, m2id or smis only works if the matching join was
 * added first. Series-id lookups are cached per instance in a dictionary, keyed by their
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using System.Text;
using NodaTime;

namespace Silhouette.DataAccess.Server.Domain
{

class AuditLogAction_server_dataAccess : AuditLogAction_dataAccess, IAuditLogAction_dataAccess
{
    /// <summary>
    /// Holds the Series-id lists from AssessmentsCreatedWithImages, keyed by
    /// "start|end|action|imageType". Entries are never removed, so repeated calls on the same
    /// instance return the same list without querying again.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyCollection<Guid>> memoizedCounts = new Dictionary<string, IReadOnlyCollection<Guid>>();

    public AuditLogAction_server_dataAccess( IDataAccess connection ) : base(connection)
    {
    }

    /// <summary>
    /// Returns the most recent action of the given type on one object, skipping rolled-back
    /// actions. It takes the top row ordered by actionDate descending.
    /// </summary>
    public AuditLogAction_rowdata GetLatestActionForEntity( Guid objectId, AuditAction action )
    {
        var sql = "select top 1 ala.* from AuditLogAction ala inner join AuditLogActionType alat on alat.auditLogActionFk = ala.id where ala.objectId = @objectId and alat.action = @action and ala.rolledBack = 0 order by ala.actionDate desc ";

        using (IDbCommand command = GetCommand(sql))
        {
            command.AddParameterWithValue( "@objectId", DbType.Guid, objectId );
            command.AddParameterWithValue( "@action", DbType.Int32, (int) action );

            return doSelectOneQuery(command);
        }
    }

    /// <summary>
    /// The metric kind picks the SELECT/COUNT expression. The image type and action pick the extra
    /// joins and filters. The count is taken over the half-open range startDate &lt;= actionDate
    /// &lt; endDate.
    /// </summary>
    public int CountForAction(AuditAction action, Instant startDate, Instant endDate, MetricImageType metricImageType, MetricKind metricKind)
    {
        // Find all matching audit records
        var sql = BuildFilterByActionQuery(action, metricImageType, metricKind);

        return this.PerformAuditActionCountQuery(sql, action, startDate, endDate);
    }

    public IReadOnlyCollection<Guid> AssessmentsCreatedWithImages(Instant startDate, Instant endDate, AuditAction action, MetricImageType imageType)
    {
        // Example key: with imageType Traceable, the key ends in "|Traceable", so the same dates
        // with imageType All make a separate cache entry.
        string key = string.Format("{0}|{1}|{2}|{3}", startDate, endDate, action, imageType);
        if (this.memoizedCounts.TryGetValue(key, out IReadOnlyCollection<Guid> result))
        {
            // We've already run this count... return it
            return result;
        }

        // Passing true below joins ImageCapture as ic. The WoundAttribute join on the next line
        // depends on that alias.
        StringBuilder sb = new StringBuilder( $"SELECT DISTINCT s.id FROM AuditLogAction {tableNameAlias}" );
        this.AuditCountQueryAppendTableJoins(sb, action, true);
        sb.AppendLine("INNER JOIN WoundAttribute wa on wa.id = ic.woundAttributeFk");
        sb.AppendLine("INNER JOIN Series s on s.id = wa.seriesFk");
        this.AuditCountQueryAppendWhereClause(sb, action, imageType);
        string query = sb.ToString();

        using (IDbCommand command = GetCommand( query ))
        {
            command.AddParameterWithValue( "@action", DbType.Int32, action );
            command.AddParameterWithValue( "@startDate", DbType.DateTime, startDate.ToDateTimeUtc() );
            command.AddParameterWithValue( "@endDate", DbType.DateTime, endDate.ToDateTimeUtc() );

            List<Guid> assessments = new List<Guid>();

            DoExecuteReader( command, r =>
            {
                assessments.Add( r.GetGuid(0) );
            } );

            // The list is cached only after the reader has been fully read, so if the query
            // throws, nothing is stored.
            this.memoizedCounts[ key ] = assessments;
            
            return assessments;
        }
    }

    public int CountAssessmentsCreatedWithNoImages(Instant startDate, Instant endDate)
    {
        // Counts distinct objectIds. The builder calls pass false and All, so ic is neither joined
        // nor filtered here, and the ic in the NOT EXISTS subquery is local to that subquery.
        var sb = new StringBuilder(this.GetDistinctCount(tableNameAlias + ".objectId") );
        AuditCountQueryAppendTableJoins(sb, AuditAction.CreateAssessment, false);
        AuditCountQueryAppendWhereClause(sb, AuditAction.CreateAssessment, MetricImageType.All);

        // This works because the WHERE builder ends with the date predicate and no trailing AND,
        // so this line can start with AND.
        sb.AppendLine("AND NOT EXISTS (SELECT ic.id from ImageCapture ic INNER JOIN WoundAttribute wa on wa.id = ic.woundAttributeFk WHERE wa.seriesFk = " + tableNameAlias + ".objectId)");

        string query = sb.ToString();
        return this.PerformAuditActionCountQuery(query, AuditAction.CreateAssessment, startDate, endDate);
    }

    public int CountAssessmentsCreatedWithFiles(Instant startDate, Instant endDate)
    {
        // Every join is an inner join, so only objects whose series has at least one wound
        // attribute linked to an attribute file are counted. The distinct count stops several
        // files on one object from counting it more than once.
        var sql = @"
" + this.GetDistinctCount(tableNameAlias + ".objectId") + @"
INNER JOIN  dbo.AuditLogActionType alat ON alat.auditLogActionFk = " + tableNameAlias + @".id
INNER JOIN  dbo.Series se ON " + tableNameAlias + @".objectId = se.id
INNER JOIN  dbo.WoundAttribute wa ON se.id = wa.seriesFk
INNER JOIN  dbo.WoundAttributeAttributeFile waaf ON wa.id = waaf.woundAttributeFk
INNER JOIN  dbo.AttributeFile atf ON waaf.attributeFileFk = atf.id
WHERE   alat.action = @action
        AND " + tableNameAlias + @".actionDate >= @startDate
        AND " + tableNameAlias + @".actionDate < @endDate
";
        return this.PerformAuditActionCountQuery(sql, AuditAction.CreateAssessment, startDate, endDate);
    }

    private int PerformAuditActionCountQuery( string sql, AuditAction action, Instant startDate, Instant endDate)
    {
        using (IDbCommand command = GetCommand(sql))
        {
            command.AddParameterWithValue("@action", DbType.Int32, action);
            command.AddParameterWithValue("@startDate", DbType.DateTime, startDate.ToDateTimeUtc() );
            command.AddParameterWithValue("@endDate", DbType.DateTime, endDate.ToDateTimeUtc() );
            return (int)this.DoScalarQuery(command);
        }
    }

    private string BuildFilterByActionQuery(AuditAction action, MetricImageType metricImageType, MetricKind metricKind)
    {
        var sb = new StringBuilder();

        // ObjectCount with ImageTraced counts distinct objectIds, and ObjectCount with any other
        // action counts plain rows. Every other metric kind counts distinct staffUserFk, which is
        // the number of users who performed the action.
        if( metricKind == MetricKind.ObjectCount )
        {
            if( action == AuditAction.ImageTraced )
            {
                sb.AppendLine( this.GetDistinctCount( tableNameAlias + ".objectId" ) );
            }
            else
            {
                sb.AppendLine( this.GetBasicCount() );
            }
        }
        else
        {
            sb.AppendLine( this.GetDistinctCount( "staffUserFk", string.Empty ) );
        }

        // ImageCapture is joined only when a traceability filter needs ic.isTraceable. Both the
        // Untraceable and Traceable filters reference ic, so both need this join.
        this.AuditCountQueryAppendTableJoins(sb, action, metricImageType == MetricImageType.Untraceable || metricImageType == MetricImageType.Traceable);
        this.AuditCountQueryAppendWhereClause(sb, action, metricImageType);
        return sb.ToString();
    }

    /// <summary>
    /// The alat join is needed by every query, because the WHERE builder always filters on
    /// alat.action.
    /// </summary>
    private void AuditCountQueryAppendTableJoins( StringBuilder sb, AuditAction action, bool joinImageCaptureToObjecId )
    {
        // Always append this
        sb.AppendLine($"INNER JOIN AuditLogActionType alat ON alat.auditLogActionFk = {tableNameAlias}.id");

        // For 3d, objectId refers to the SurfaceModel... we have to use the MainImage attribute instead...  This will be used by
        // Quantification, but clearly not by traceable
        if( action == AuditAction.ImageCaptureMobile2D || action == AuditAction.ImageCaptureDevice2D )
        {
            sb.AppendLine($"INNER JOIN Mobile2DImageData m2id ON m2id.imageCaptureFk = {tableNameAlias}.objectId");
        }
        else if (action == AuditAction.ImageCaptureMobile3D || action == AuditAction.ImageCaptureDevice3D)
        {
            sb.AppendLine($"INNER JOIN SurfaceModelImageSet smis ON smis.mainImageFk = {tableNameAlias}.objectId");
        } 

        // When this is false, the WHERE clause must not be built with Traceable or Untraceable,
        // because those filters refer to ic.
        if (joinImageCaptureToObjecId)
        {
            sb.AppendLine($"INNER JOIN ImageCapture ic ON ic.id = {tableNameAlias}.objectId");
        }
    }

    private void AuditCountQueryAppendWhereClause( StringBuilder sb, AuditAction action, MetricImageType metricImageType )
    {
        // Each optional filter line ends with "AND", and the fixed predicates come last. This
        // keeps the clause well formed in every combination. Example: Traceable with
        // ImageCaptureMobile2D gives "ic.isTraceable = 1 AND", then "m2id.acceptedByUser = 1 AND",
        // then the action and date predicates.
        sb.AppendLine("WHERE");

        if (metricImageType == MetricImageType.Untraceable)
        {
            sb.AppendLine($"ic.isTraceable = 0 AND");
        }
        else if (metricImageType == MetricImageType.Traceable)
        {
            sb.AppendLine($"ic.isTraceable = 1 AND");
        }

        // These acceptedByUser filters refer to m2id and smis, which the join builder adds only
        // for these same 2D and 3D actions.
        if( action == AuditAction.ImageCaptureMobile2D || action == AuditAction.ImageCaptureDevice2D )
        {
            sb.AppendLine($"m2id.acceptedByUser = 1 AND");
        }
        else if (action == AuditAction.ImageCaptureMobile3D || action == AuditAction.ImageCaptureDevice3D)
        {
            sb.AppendLine($"smis.acceptedByUser = 1 AND");
        }

        sb.AppendLine("alat.action = @action AND");
        sb.AppendLine($"{tableNameAlias}.actionDate >= @startDate AND {tableNameAlias}.actionDate < @endDate");
    }
}

}
