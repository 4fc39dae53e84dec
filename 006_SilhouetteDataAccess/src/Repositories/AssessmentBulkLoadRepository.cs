/*
 * Loads data for a batch of assessments by first bulk-copying their ids into the temporary table
 * #AssessmentIds, then running one query per entity type that joins against that table.
 * CreateAssessmentIdTable must therefore run before any Get method, on a session that can still
 * see the temporary table. Each Get method uses the wrapper's connection and transaction, skips
 * soft-deleted rows, and returns the results keyed by series id. Dictionaries hold one row per
 * assessment, and lookups hold many.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Dapper;

using NodaTime;

using Silhouette.DataAccess.DapperTypeHandlers;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.Shared.Util;

namespace Silhouette.DataAccess.Repositories
{
  public class AssessmentBulkLoadRepository : IAssessmentBulkLoadRepository
  {
    #region Private Types

    /// <summary>
    /// Adds the seriesFk column that the Orders query joins in from OrderSeries, so each order can
    /// be grouped by assessment.
    /// </summary>
    private class Order_rowdata_withSeries : Order_rowdata
    {
      public Guid SeriesFk { get; set; }
    }

    /// <summary>
    /// Carries the seriesFk taken from the parent WoundState row, so attributes can be grouped by
    /// assessment.
    /// </summary>
    private class WoundStateAttribute_rowdata_withSeries : WoundStateAttribute_rowdata
    {
      public Guid SeriesFk { get; set; }
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// The leading '#' makes SQL Server create a local temporary table, which is visible only to
    /// the session that created it.
    /// </summary>
    private const string AssessmentIdTempTableName = "#AssessmentIds";

    #endregion

    #region Static Constructors

    /// <summary>
    /// Runs once before the type is first used, so the Dapper type handler is registered before any
    /// query here maps rows.
    /// </summary>
    static AssessmentBulkLoadRepository()
    {
      SqlMapper.AddTypeHandler(InstantHandler.Default);
    }

    #endregion

    #region Public Methods

    public void CreateAssessmentIdTable(IEnumerable<Guid> assessmentIds)
    {
      // There is no existence check, so calling this twice in the same session fails because the
      // table already exists.
      Database.Instance.ExecuteNonQuery("create table " + AssessmentIdTempTableName + " (id uniqueidentifier not null)");

      using (var table = new DataTable())
      {
        table.Columns.Add("id", typeof(Guid));

        foreach (var assessmentId in assessmentIds)
        {
          table.Rows.Add(assessmentId);
        }

        using (var connectionWrapper = Database.Instance.GetConnection())
        {
          // The bulk copy joins the wrapper's transaction, so the ids are visible to queries in
          // that same transaction.
          var bulkCopy = new System.Data.SqlClient.SqlBulkCopy(connectionWrapper.Connection, System.Data.SqlClient.SqlBulkCopyOptions.Default, connectionWrapper.Transaction);
          bulkCopy.DestinationTableName = AssessmentIdTempTableName;
          bulkCopy.WriteToServer(table);
        }
      }
    }

    public Dictionary<Guid, AssessmentSignature> GetAssessmentSignatures()
    {
      using (var connectionWrapper = Database.Instance.GetConnection())
      {
        var sql = @"SELECT sig.*
        FROM [dbo].[AssessmentSignature] sig
        INNER JOIN #AssessmentIds ids on ids.id = sig.seriesFk
        WHERE sig.isDeleted = 0";

        // ToDictionary throws if two undeleted signatures share a seriesFk, so at most one per
        // assessment is allowed.
        return connectionWrapper.Connection
          .Query<AssessmentSignature_rowdata>(sql, transaction: connectionWrapper.Transaction, buffered: true)
          .ToDictionary(
            row => row.seriesFk,
            AssessmentSignature.Load);
      }
    }

    public ILookup<Guid, Order> GetOrders()
    {
      using (var connectionWrapper = Database.Instance.GetConnection())
      {
        // Load the order data
        var sql = @"select o.*, os.seriesFk
        FROM [dbo].[Order] o
        INNER JOIN [dbo].[OrderSeries] os ON os.orderFk = o.id
        INNER JOIN #AssessmentIds ids on ids.id = os.seriesFk
        WHERE o.isDeleted = 0 AND os.isDeleted = 0";

        // Indexing the lookup with an assessment that has no orders returns an empty sequence
        // rather than throwing.
        return connectionWrapper.Connection
          .Query<Order_rowdata_withSeries>(sql, transaction: connectionWrapper.Transaction, buffered: true)
          .ToLookup(
            row => row.SeriesFk,
            Order.Load);
      }
    }

    public ILookup<Guid, WoundAttribute> GetWoundAttributes()
    {
      using (var connectionWrapper = Database.Instance.GetConnection())
      {
        // Load the WoundAttribute data
        var sql = @"SELECT wa.*
        FROM [dbo].[WoundAttribute] wa
        INNER JOIN #AssessmentIds ids on ids.id = wa.seriesFk
        WHERE wa.isDeleted = 0";

        return connectionWrapper.Connection.Query<WoundAttribute_rowdata>(sql, transaction: connectionWrapper.Transaction, buffered: true).ToLookup(
          row => row.seriesFk,
          WoundAttribute.Load);
      }
    }

    public Dictionary<Guid, WoundState> GetWoundStates()
    {
      using (var connectionWrapper = Database.Instance.GetConnection())
      {
        // Load the WoundState data
        var sql = @"SELECT ws.*
        FROM [dbo].[WoundState] ws
        INNER JOIN #AssessmentIds ids on ids.id = ws.seriesFk
        WHERE ws.isDeleted = 0";

        // Throws if a loaded state has no SeriesId, or if two undeleted states share one
        // assessment.
        return connectionWrapper.Connection
          .Query<WoundState_rowdata>(sql, transaction: connectionWrapper.Transaction, buffered: true)
          .Select(WoundState.Load)
          .ToDictionary(
            row => row.SeriesId.Value,
            Defines.Identity);
      }
    }

    public ILookup<Guid, WoundStateAttribute> GetWoundStateAttributes()
    {
      using (var connectionWrapper = Database.Instance.GetConnection())
      {
        // Load the WoundStateAttribute data
        var sql = @"SELECT wsa.*, ws.seriesFk
        FROM [dbo].[WoundStateAttribute] wsa
        INNER JOIN [dbo].[WoundState] ws ON wsa.woundStateFk = ws.id
        INNER JOIN #AssessmentIds ids on ids.id = ws.seriesFk
        WHERE ws.isDeleted = 0 AND wsa.isDeleted = 0";

        // Filtering on ws.isDeleted also drops attributes whose parent wound state is
        // soft-deleted.
        return connectionWrapper.Connection
          .Query<WoundStateAttribute_rowdata_withSeries>(sql, transaction: connectionWrapper.Transaction, buffered: true)
          .ToLookup(
            row => row.SeriesFk,
            WoundStateAttribute.Load);
      }
    }

    #endregion
  }
}
