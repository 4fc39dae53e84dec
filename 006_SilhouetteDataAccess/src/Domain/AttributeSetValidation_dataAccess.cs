/*
 * Reads and writes rows of the AttributeSetValidation table. Each row holds a validation
 * expression and an error message for one attribute set, an optional display attribute type and an
 * evaluation order. SelectByAttributeSet builds its query through GetStandardSelect and runs it
 * with doSelectQuery, and ReadRows maps reader rows into rowdata objects, treating
 * displayAttributeTypeFk as the one nullable column. insert and update stamp serverChangeDate from
 * the clock onto the row before binding. update also narrows modSyncState to either 1 or 2. Every
 * command is parameterised and is disposed by its using block.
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

  #region AttributeSetValidation_dataAccess (abstract class)
  /// <summary>
  /// AttributeSetValidation data access class.
  /// </summary>
  internal abstract class AttributeSetValidation_dataAccess : Silhouette.DataAccess.Framework.DataAccessBase<AttributeSetValidation_rowdata> {
    /// <summary>
    /// Supplies the current instant for serverChangeDate stamps. It is fixed at construction, so
    /// tests can inject a fixed IClock.
    /// </summary>
    private readonly IClock clock;
    #region GetByXXX methods
    /// <summary>
    /// Passes false for includeDeleted, and the caller has no parameter to change it. The ORDER BY
    /// is appended as literal text instead of GetGeneralOrderByString, so results come back in
    /// ascending evaluation order. For example, rows with orders 3, 1 and 2 are returned as 1, 2,
    /// 3. Rows with equal orders have no fixed relative order.
    /// </summary>
    public List<AttributeSetValidation_rowdata> SelectByAttributeSet(Guid attributeSetId) {
      string sql = this.GetStandardSelect(false, " attributeSetFk = @attributeSetId ") + " ORDER BY EvaluationOrder";
      using (IDbCommand command = this.GetCommand(sql)) {
        // The parameter name must match @attributeSetId in the filter text above.
        command.AddParameterWithValue("@attributeSetId", DbType.Guid, attributeSetId);
        return this.doSelectQuery(command);
      }
    }
    #endregion
    #region constructors
    /// <summary>
    /// AttributeSetValidation_dataAccess constructor.
    /// </summary>
    /// <param name="dataAccess"></param>
    /// <param name="clock"></param>
    public AttributeSetValidation_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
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
    public void insert(AttributeSetValidation_rowdata row) {
      //set change date
      row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
      // modSyncState is absent from the column list, so a new row takes that column's value from
      // the table itself. Only update writes it.
      string sql = "insert [AttributeSetValidation] (id, [attributeSetFk], [validationExpression], [validationErrorMessage], [displayAttributeTypeFk], [evaluationOrder], [serverChangeDate], [isDeleted]) values(@id, @attributeSetFk, @validationExpression, @validationErrorMessage, @displayAttributeTypeFk, @evaluationOrder, @serverChangeDate, @isDeleted)";
      using (IDbCommand command = this.GetCommand(sql)) {
        //add parameters
        command.AddParameterWithValue("@id", DbType.Guid, row.id);
        command.AddParameterWithValue("@attributeSetFk", DbType.Guid, nullForNothing(row.attributeSetFk));
        // The expression and the message are bound as String parameters, so their text is never
        // spliced into the SQL statement.
        command.AddParameterWithValue("@validationExpression", DbType.String, nullForNothing(row.validationExpression));
        command.AddParameterWithValue("@validationErrorMessage", DbType.String, nullForNothing(row.validationErrorMessage));
        // displayAttributeTypeFk may be empty on the row. ReadRows reads a NULL back as null
        // through its IsDBNull check.
        command.AddParameterWithValue("@displayAttributeTypeFk", DbType.Guid, nullForNothing(row.displayAttributeTypeFk));
        command.AddParameterWithValue("@evaluationOrder", DbType.Int32, nullForNothing(row.evaluationOrder));
        // The instant stamped on the row above is converted with ToDateTimeUtc, so the stored
        // value is that same moment in UTC.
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
    public void update(AttributeSetValidation_rowdata row) {
      //set change date
      row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
      // Overwrites every data column of the row matched by id. If no row has that id, the
      // statement matches nothing. isDeleted is an ordinary column here, so soft-deleting or
      // restoring goes through this method.
      string sql = "update [AttributeSetValidation] set [attributeSetFk] = @attributeSetFk, [validationExpression] = @validationExpression, [validationErrorMessage] = @validationErrorMessage, [displayAttributeTypeFk] = @displayAttributeTypeFk, [evaluationOrder] = @evaluationOrder, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
      using (IDbCommand command = this.GetCommand(sql)) {
        //add parameters
        command.AddParameterWithValue("@id", DbType.Guid, row.id);
        command.AddParameterWithValue("@attributeSetFk", DbType.Guid, nullForNothing(row.attributeSetFk));
        command.AddParameterWithValue("@validationExpression", DbType.String, nullForNothing(row.validationExpression));
        command.AddParameterWithValue("@validationErrorMessage", DbType.String, nullForNothing(row.validationErrorMessage));
        command.AddParameterWithValue("@displayAttributeTypeFk", DbType.Guid, nullForNothing(row.displayAttributeTypeFk));
        command.AddParameterWithValue("@evaluationOrder", DbType.Int32, nullForNothing(row.evaluationOrder));
        // Only the value 2 survives, and any other value is written as 1. For example,
        // modSyncState 0 becomes 1, while 2 stays 2.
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
    protected override List<AttributeSetValidation_rowdata> ReadRows(IDataReader reader) {
      // The list starts empty and is returned unchanged when the reader has no rows, so null is
      // never returned.
      List<AttributeSetValidation_rowdata> result = new List<AttributeSetValidation_rowdata>();
      int id_ord = 0;
      int attributeSetFk_ord = 0;
      int validationExpression_ord = 0;
      int validationErrorMessage_ord = 0;
      int displayAttributeTypeFk_ord = 0;
      int evaluationOrder_ord = 0;
      int modSyncState_ord = 0;
      int serverChangeDate_ord = 0;
      int isDeleted_ord = 0;
      List<Tuple<string, int>> ordinals = new List<Tuple<string, int>>();
      // Ordinals are resolved by name once, before the loop, so each row is read by index and
      // column order in the select does not matter.
      id_ord = reader.GetOrdinal("id");
      attributeSetFk_ord = reader.GetOrdinal("attributeSetFk");
      validationExpression_ord = reader.GetOrdinal("validationExpression");
      validationErrorMessage_ord = reader.GetOrdinal("validationErrorMessage");
      displayAttributeTypeFk_ord = reader.GetOrdinal("displayAttributeTypeFk");
      evaluationOrder_ord = reader.GetOrdinal("evaluationOrder");
      modSyncState_ord = reader.GetOrdinal("modSyncState");
      serverChangeDate_ord = reader.GetOrdinal("serverChangeDate");
      isDeleted_ord = reader.GetOrdinal("isDeleted");
      while (reader.Read()) {
        var id = reader.GetGuid(id_ord);
        var modSyncState = reader.GetInt32(modSyncState_ord);
        var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate_ord));
        var isDeleted = reader.GetBoolean(isDeleted_ord);
        // The constructor takes id, modSyncState and serverChangeDate, and the other fields are
        // assigned after it.
        AttributeSetValidation_rowdata row = new AttributeSetValidation_rowdata(id, modSyncState, serverChangeDate);
        row.attributeSetFk = reader.GetGuid(attributeSetFk_ord);
        // validationExpression and validationErrorMessage are read with GetString without a null
        // check, so these columns must hold text in every row returned.
        row.validationExpression = reader.GetString(validationExpression_ord);
        row.validationErrorMessage = reader.GetString(validationErrorMessage_ord);
        // This is the only column guarded by IsDBNull. A NULL becomes a null reference on the row,
        // and GetGuid is not called for it.
        if (reader.IsDBNull(displayAttributeTypeFk_ord)) {
          row.displayAttributeTypeFk = null;
        } else {
          row.displayAttributeTypeFk = reader.GetGuid(displayAttributeTypeFk_ord);
        }
        // evaluationOrder is read without a null check, so it must be set on every row, and
        // SelectByAttributeSet sorts by it.
        row.evaluationOrder = reader.GetInt32(evaluationOrder_ord);
        row.isDeleted = reader.GetBoolean(isDeleted_ord);
        result.Add(row);
      }
      return result;
    }
    #endregion
    #region overridden abstract properties
    protected override string tableName                       { get { return "[AttributeSetValidation]"; } }
    protected override string tableNameAlias                  { get { return "[asv]"; } }
    /// <summary>
    /// Each column is qualified with [asv], the same text tableNameAlias returns, so the two must
    /// change together.
    /// </summary>
    protected override string standardColumns                 { get { return " [asv].[id], [asv].[attributeSetFk], [asv].[validationExpression], [asv].[validationErrorMessage], [asv].[displayAttributeTypeFk], [asv].[evaluationOrder], [asv].[modSyncState], [asv].[serverChangeDate], [asv].[isDeleted] "; } }
    /// <summary>
    /// Reports the table as soft-deleting, which matches the isDeleted column that insert and
    /// update write.
    /// </summary>
    protected override bool isSoftDelete                      { get { return true; } }
    #endregion
  }
  #endregion
}
