/*
 * Reads and writes rows of the AttributeSetAssessmentTypeVersion table, where each row links an
 * attribute set to an assessment type version and carries an orderIndex and a soft-delete flag.
 * The query method passes a WHERE fragment to GetStandardSelect, binds its parameter, and runs the
 * command through doSelectQuery. ReadRows turns a reader's rows into rowdata objects. insert and
 * update take the current instant from the injected clock and store it on the row before binding
 * it, so after either call the caller's row object holds the serverChangeDate that was written.
 * Every command is parameterised and is disposed by its using block.
 */
namespace Silhouette.DataAccess.Domain {
  using System;
  using System.Collections.Generic;
  using Silhouette.DataAccess;
  using Silhouette.DataAccess.Extensions;
  using Silhouette.DataAccess.Framework;
  using IDataReader = System.Data.IDataReader;
  using IDbCommand = System.Data.IDbCommand;
  using DbType = System.Data.DbType;
  using Instant = global::NodaTime.Instant;
  using IClock = global::NodaTime.IClock;
  using SystemClock = global::NodaTime.SystemClock;
  using DateTimeZone = global::NodaTime.DateTimeZone;
  using LocalDateTime = global::NodaTime.LocalDateTime;
  using DateHelper = Silhouette.DataAccess.DateHelper;
  using Silhouette.DataAccess.Domain.RowClasses;

  #region AttributeSetAssessmentTypeVersion_dataAccess (abstract class)
  /// <summary>
  /// AttributeSetAssessmentTypeVersion data access class.
  /// </summary>
  internal abstract class AttributeSetAssessmentTypeVersion_dataAccess : Silhouette.DataAccess.Framework.DataAccessBase<AttributeSetAssessmentTypeVersion_rowdata> {
    /// <summary>
    /// Supplies the current instant for serverChangeDate stamps. It is fixed at construction, so a
    /// test can pass its own IClock to get predictable timestamps.
    /// </summary>
    private readonly IClock clock;
    #region GetByXXX methods
    /// <summary>
    /// The filter text goes to GetStandardSelect together with includeDeleted, and
    /// GetGeneralOrderByString is appended after it, so that string alone decides the order of the
    /// result.
    /// </summary>
    public List<AttributeSetAssessmentTypeVersion_rowdata> SelectByAssessmentTypeVersion(Guid id, bool includeDeleted = false) {
      string sql = this.GetStandardSelect(includeDeleted, " assessmentTypeVersionFk = @id ") + GetGeneralOrderByString();
      using (IDbCommand command = this.GetCommand(sql)) {
        // The parameter name must match @id in the filter above. The id is bound as a Guid value,
        // not spliced into the SQL text.
        command.AddParameterWithValue("@id", DbType.Guid, id);
        return this.doSelectQuery(command);
      }
    }
    #endregion
    #region constructors
    /// <summary>
    /// AttributeSetAssessmentTypeVersion_dataAccess constructor.
    /// </summary>
    /// <param name="dataAccess"></param>
    /// <param name="clock"></param>
    public AttributeSetAssessmentTypeVersion_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
      // When no clock is given, the system clock is used, so production callers can leave the
      // argument out.
      this.clock = clock ?? SystemClock.Instance;
    }
    #endregion
    #region public insert, update
    /// <summary>
    /// This will add the supplied row in the database.
    /// </summary>
    /// <param name="row">The row to insert.</param>
    public void insert(AttributeSetAssessmentTypeVersion_rowdata row) {
      //set change date
      row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
      // modSyncState is not in the column list, so a new row gets whatever the table itself
      // supplies for that column. Only update writes it.
      string sql = "insert [AttributeSetAssessmentTypeVersion] (id, [attributeSetFk], [assessmentTypeVersionFk], [orderIndex], [serverChangeDate], [isDeleted]) values(@id, @attributeSetFk, @assessmentTypeVersionFk, @orderIndex, @serverChangeDate, @isDeleted)";
      using (IDbCommand command = this.GetCommand(sql)) {
        //add parameters
        command.AddParameterWithValue("@id", DbType.Guid, row.id);
        command.AddParameterWithValue("@attributeSetFk", DbType.Guid, nullForNothing(row.attributeSetFk));
        command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
        command.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
        // ToDateTimeUtc turns the instant stamped on the row just above into a UTC DateTime, so
        // the stored value and row.serverChangeDate describe the same moment.
        command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
        command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

        //execute
        this.DoQuery(command);
      }
    }

    /// <summary>
    /// This will update the supplied row in the database.
    /// </summary>
    /// <param name="row">The row to update.</param>
    public void update(AttributeSetAssessmentTypeVersion_rowdata row) {
      //set change date
      row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
      // Every data column is overwritten from the row, and the row is matched by id. If no row has
      // that id, the statement matches nothing. isDeleted is written like any other column, so
      // soft-deleting or restoring a row means setting row.isDeleted and calling update.
      string sql = "update [AttributeSetAssessmentTypeVersion] set [attributeSetFk] = @attributeSetFk, [assessmentTypeVersionFk] = @assessmentTypeVersionFk, [orderIndex] = @orderIndex, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
      using (IDbCommand command = this.GetCommand(sql)) {
        //add parameters
        command.AddParameterWithValue("@id", DbType.Guid, row.id);
        command.AddParameterWithValue("@attributeSetFk", DbType.Guid, nullForNothing(row.attributeSetFk));
        command.AddParameterWithValue("@assessmentTypeVersionFk", DbType.Guid, nullForNothing(row.assessmentTypeVersionFk));
        command.AddParameterWithValue("@orderIndex", DbType.Int32, nullForNothing(row.orderIndex));
        // Only the value 2 is kept, and anything else is written as 1. For example, a row holding
        // modSyncState 0 or 3 is stored as 1, while 2 stays 2.
        command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == 2) ? 2 : 1);
        command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
        command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));

        //execute
        this.DoQuery(command);
      }
    }
    #endregion
    #region ReadRows abstract method implementation
    /// <summary>
    /// Reads all rows from the datareader
    /// </summary>
    /// <param name="reader">An IDataReader pointing to the rows that should be read.</param>
    /// <returns>A strongly typed list containing the rows. Null is never returned.</returns>
    protected override List<AttributeSetAssessmentTypeVersion_rowdata> ReadRows(IDataReader reader) {
      // The list starts empty and is returned as is when the reader has no rows, so the result is
      // an empty list rather than null.
      List<AttributeSetAssessmentTypeVersion_rowdata> result = new List<AttributeSetAssessmentTypeVersion_rowdata>();
      int id_ord = 0;
      int attributeSetFk_ord = 0;
      int assessmentTypeVersionFk_ord = 0;
      int orderIndex_ord = 0;
      int modSyncState_ord = 0;
      int serverChangeDate_ord = 0;
      int isDeleted_ord = 0;
      List<Tuple<string, int>> ordinals = new List<Tuple<string, int>>();
      // Ordinals are looked up by column name once, before the loop. Every row is then read by
      // index, so the column order in standardColumns does not matter here.
      id_ord = reader.GetOrdinal("id");
      attributeSetFk_ord = reader.GetOrdinal("attributeSetFk");
      assessmentTypeVersionFk_ord = reader.GetOrdinal("assessmentTypeVersionFk");
      orderIndex_ord = reader.GetOrdinal("orderIndex");
      modSyncState_ord = reader.GetOrdinal("modSyncState");
      serverChangeDate_ord = reader.GetOrdinal("serverChangeDate");
      isDeleted_ord = reader.GetOrdinal("isDeleted");
      while (reader.Read()) {
        var id = reader.GetGuid(id_ord);
        var modSyncState = reader.GetInt32(modSyncState_ord);
        var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate_ord));
        var isDeleted = reader.GetBoolean(isDeleted_ord);
        // The constructor takes id, modSyncState and serverChangeDate, and the remaining fields
        // are assigned after it. None of these columns is checked with IsDBNull, so each one must
        // hold a value in every returned row.
        AttributeSetAssessmentTypeVersion_rowdata row = new AttributeSetAssessmentTypeVersion_rowdata(id, modSyncState, serverChangeDate);
        row.attributeSetFk = reader.GetGuid(attributeSetFk_ord);
        row.assessmentTypeVersionFk = reader.GetGuid(assessmentTypeVersionFk_ord);
        row.orderIndex = reader.GetInt32(orderIndex_ord);
        row.isDeleted = reader.GetBoolean(isDeleted_ord);
        result.Add(row);
      }
      return result;
    }
    #endregion
    #region overridden abstract properties
    protected override string tableName                       { get { return "[AttributeSetAssessmentTypeVersion]"; } }
    protected override string tableNameAlias                  { get { return "[asatv]"; } }
    /// <summary>
    /// Each column is qualified with [asatv], the same text tableNameAlias returns, so the two must
    /// be kept in step.
    /// </summary>
    protected override string standardColumns                 { get { return " [asatv].[id], [asatv].[attributeSetFk], [asatv].[assessmentTypeVersionFk], [asatv].[orderIndex], [asatv].[modSyncState], [asatv].[serverChangeDate], [asatv].[isDeleted] "; } }
    /// <summary>
    /// Reports the table as soft-deleting, which matches the isDeleted column that insert and
    /// update write.
    /// </summary>
    protected override bool isSoftDelete                      { get { return true; } }
    #endregion
  }
  #endregion
}
