/*
 * Reads and writes rows of the AttributeSet table and answers four lookups over it. These find the
 * sets attached to an assessment type version, the sets of one type, the patient sets assignable
 * to an assessment type, and the sets sharing an attributeSetKey. Three lookups hand a WHERE
 * fragment to GetStandardSelect. GetAttributeSets instead writes a three-table join by hand and
 * embeds standardColumns, whose [as] alias its FROM clause repeats. insert and update stamp
 * serverChangeDate from the clock onto the row before binding, and ReadRows maps each reader row
 * into a rowdata object, null-checking the five optional columns.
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

  #region AttributeSet_dataAccess (abstract class)
  /// <summary>
  /// AttributeSet data access class.
  /// </summary>
  internal abstract class AttributeSet_dataAccess : Silhouette.DataAccess.Framework.DataAccessBase<AttributeSet_rowdata> {
    /// <summary>
    /// Supplies the current instant for serverChangeDate stamps. It is fixed at construction, so
    /// tests can pass their own IClock.
    /// </summary>
    private readonly IClock clock;
    #region CustomQueries
    /// <summary>
    /// Returns the sets linked to one assessment type version through
    /// AttributeSetAssessmentTypeVersion, sorted by the link's orderIndex. A set is left out when
    /// the version, the link or the set itself has isDeleted set. For example, live links with
    /// orderIndex 2 to set A and 1 to set B return B, then A. A set joined by two live links to the
    /// same version appears twice.
    /// </summary>
    public List<AttributeSet_rowdata> GetAttributeSets(Guid assessmentTypeVersionId) {
      // standardColumns is inserted verbatim and its columns are qualified with [as], so the FROM
      // alias here must stay [as]. The join aliases asa and atv are local to this query.
      string sql = $@"
      SELECT {standardColumns} FROM AttributeSet [as]
      INNER JOIN AttributeSetAssessmentTypeVersion asa ON [as].id = asa.attributeSetFk
      INNER JOIN AssessmentTypeVersion atv on asa.assessmentTypeVersionFk = atv.id
      WHERE atv.id = @AssessmentTypeVersionId and atv.isDeleted = 0 and asa.isDeleted = 0 and [as].isDeleted = 0
      ORDER BY asa.orderIndex;";
      using (IDbCommand command = this.GetCommand(sql)) {
        // Binds the version id as a Guid under the name used in the WHERE clause.
        command.AddParameterWithValue("@AssessmentTypeVersionId", DbType.Guid, assessmentTypeVersionId);
        return this.doSelectQuery(command);
      }
    }

    /// <summary>
    /// Filters on the type column by the enum's numeric value. It is bound as Int16 to match the
    /// GetInt16 read of type in ReadRows.
    /// </summary>
    public List<AttributeSet_rowdata> GetAttributeSetsByType(AttributeSetType attributeSetType) {
      string sql = GetStandardSelect(false, "type = @AttributeTypeType");
      using (IDbCommand command = this.GetCommand(sql)) {
        command.AddParameterWithValue("@AttributeTypeType", DbType.Int16, (short)attributeSetType);
        return this.doSelectQuery(command);
      }
    }

    public List<AttributeSet_rowdata> GetAttributeSetsAssignablePatientNoteAssessmentType(Guid assessmentTypeId) {
      // The Patient value is written into the SQL text as a number, while the assessment type id
      // stays a parameter. For example, with Patient sets whose fk is X, null and Y, a query for X
      // returns the first two. A set of another type is excluded even when its fk is X.
      string sql = GetStandardSelect(false, $"type = {(short)AttributeSetType.Patient} and (patientNoteAssessmentTypeFk = @AssessmentTypeId or patientNoteAssessmentTypeFk is null)");
      using (IDbCommand command = this.GetCommand(sql)) {
        command.AddParameterWithValue("@AssessmentTypeId", DbType.Guid, assessmentTypeId);
        return this.doSelectQuery(command);
      }
    }

    /// <summary>
    /// A key can match several rows, so the result is a list rather than a single row.
    /// </summary>
    public List<AttributeSet_rowdata> GetAttributeSetsByAttributeSetKey(Guid attributeSetKey) {
      string sql = GetStandardSelect(false, "attributeSetKey = @AttributeSetKey");
      using (IDbCommand command = this.GetCommand(sql)) {
        command.AddParameterWithValue("@AttributeSetKey", DbType.Guid, attributeSetKey);
        return this.doSelectQuery(command);
      }
    }
    #endregion
    #region constructors
    /// <summary>
    /// AttributeSet_dataAccess constructor.
    /// </summary>
    /// <param name="dataAccess"></param>
    /// <param name="clock"></param>
    public AttributeSet_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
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
    public void insert(AttributeSet_rowdata row) {
      //set change date
      row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
      // Column order here differs from update and from standardColumns, but parameters are bound
      // by name, so only the names must agree. modSyncState is omitted, so a new row takes that
      // column's value from the table itself.
      string sql = "insert [AttributeSet] (id, [name], [isDeleted], [serverChangeDate], [description], [attributeSetKey], [versionType], [type], [patientNoteAssessmentTypeFk], [publishDate], [viewerInfo], [editorInfo]) values(@id, @name, @isDeleted, @serverChangeDate, @description, @attributeSetKey, @versionType, @type, @patientNoteAssessmentTypeFk, @publishDate, @viewerInfo, @editorInfo)";
      using (IDbCommand command = this.GetCommand(sql)) {
        //add parameters
        command.AddParameterWithValue("@id", DbType.Guid, row.id);
        command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
        command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
        // ToDateTimeUtc turns the instant stamped on the row just above into UTC, so the stored
        // value and row.serverChangeDate match.
        command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
        command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
        command.AddParameterWithValue("@attributeSetKey", DbType.Guid, nullForNothing(row.attributeSetKey));
        command.AddParameterWithValue("@versionType", DbType.Int16, nullForNothing(row.versionType));
        // versionType and type are bound as Int16, matching the GetInt16 reads in ReadRows and the
        // short used by GetAttributeSetsByType.
        command.AddParameterWithValue("@type", DbType.Int16, nullForNothing(row.type));
        command.AddParameterWithValue("@patientNoteAssessmentTypeFk", DbType.Guid, nullForNothing(row.patientNoteAssessmentTypeFk));
        // publishDate, like viewerInfo and editorInfo, may be empty on the row. ReadRows reads
        // each of these back through an IsDBNull check.
        command.AddParameterWithValue("@publishDate", DbType.DateTime, nullForNothing(row.publishDate));
        command.AddParameterWithValue("@viewerInfo", DbType.String, nullForNothing(row.viewerInfo));
        command.AddParameterWithValue("@editorInfo", DbType.String, nullForNothing(row.editorInfo));

        //execute
        this.DoQuery(command);
      }
    }

    /// <summary>
    /// This will update the supplied row in the database.
    /// </summary>
    /// <param name="row">The row to update.</param>
    public void update(AttributeSet_rowdata row) {
      //set change date
      row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
      // Overwrites every data column of the row matched by id, including isDeleted, so
      // soft-deleting or restoring a set goes through this method. If no row has that id, the
      // statement matches nothing.
      string sql = "update [AttributeSet] set [name] = @name, [isDeleted] = @isDeleted, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [description] = @description, [attributeSetKey] = @attributeSetKey, [versionType] = @versionType, [type] = @type, [patientNoteAssessmentTypeFk] = @patientNoteAssessmentTypeFk, [publishDate] = @publishDate, [viewerInfo] = @viewerInfo, [editorInfo] = @editorInfo  where id = @id";
      using (IDbCommand command = this.GetCommand(sql)) {
        //add parameters
        command.AddParameterWithValue("@id", DbType.Guid, row.id);
        command.AddParameterWithValue("@name", DbType.String, nullForNothing(row.name));
        command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
        // Only 2 is kept, and any other value is stored as 1. For example, modSyncState 0 or 5 is
        // written as 1.
        command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == 2) ? 2 : 1);
        command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
        command.AddParameterWithValue("@description", DbType.String, nullForNothing(row.description));
        command.AddParameterWithValue("@attributeSetKey", DbType.Guid, nullForNothing(row.attributeSetKey));
        command.AddParameterWithValue("@versionType", DbType.Int16, nullForNothing(row.versionType));
        command.AddParameterWithValue("@type", DbType.Int16, nullForNothing(row.type));
        command.AddParameterWithValue("@patientNoteAssessmentTypeFk", DbType.Guid, nullForNothing(row.patientNoteAssessmentTypeFk));
        command.AddParameterWithValue("@publishDate", DbType.DateTime, nullForNothing(row.publishDate));
        command.AddParameterWithValue("@viewerInfo", DbType.String, nullForNothing(row.viewerInfo));
        command.AddParameterWithValue("@editorInfo", DbType.String, nullForNothing(row.editorInfo));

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
    protected override List<AttributeSet_rowdata> ReadRows(IDataReader reader) {
      // The list starts empty and is returned unchanged when the reader has no rows, so null is
      // never returned.
      List<AttributeSet_rowdata> result = new List<AttributeSet_rowdata>();
      int id_ord = 0;
      int name_ord = 0;
      int isDeleted_ord = 0;
      int modSyncState_ord = 0;
      int serverChangeDate_ord = 0;
      int description_ord = 0;
      int attributeSetKey_ord = 0;
      int versionType_ord = 0;
      int type_ord = 0;
      int patientNoteAssessmentTypeFk_ord = 0;
      int publishDate_ord = 0;
      int viewerInfo_ord = 0;
      int editorInfo_ord = 0;
      List<Tuple<string, int>> ordinals = new List<Tuple<string, int>>();
      // Ordinals are looked up by name once, before the loop. Every row is then read by index, so
      // column order in either select does not matter here.
      id_ord = reader.GetOrdinal("id");
      name_ord = reader.GetOrdinal("name");
      isDeleted_ord = reader.GetOrdinal("isDeleted");
      modSyncState_ord = reader.GetOrdinal("modSyncState");
      serverChangeDate_ord = reader.GetOrdinal("serverChangeDate");
      description_ord = reader.GetOrdinal("description");
      attributeSetKey_ord = reader.GetOrdinal("attributeSetKey");
      versionType_ord = reader.GetOrdinal("versionType");
      type_ord = reader.GetOrdinal("type");
      patientNoteAssessmentTypeFk_ord = reader.GetOrdinal("patientNoteAssessmentTypeFk");
      publishDate_ord = reader.GetOrdinal("publishDate");
      viewerInfo_ord = reader.GetOrdinal("viewerInfo");
      editorInfo_ord = reader.GetOrdinal("editorInfo");
      while (reader.Read()) {
        var id = reader.GetGuid(id_ord);
        var modSyncState = reader.GetInt32(modSyncState_ord);
        var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate_ord));
        var isDeleted = reader.GetBoolean(isDeleted_ord);
        // The constructor takes id, modSyncState and serverChangeDate, and the rest are assigned
        // after it. name, attributeSetKey, versionType and type are read without a null check, so
        // they must be set in every returned row.
        AttributeSet_rowdata row = new AttributeSet_rowdata(id, modSyncState, serverChangeDate);
        row.name = reader.GetString(name_ord);
        row.isDeleted = reader.GetBoolean(isDeleted_ord);
        // description, patientNoteAssessmentTypeFk, publishDate, viewerInfo and editorInfo are
        // each guarded by IsDBNull, and a NULL column becomes null on the row.
        if (reader.IsDBNull(description_ord)) {
          row.description = null;
        } else {
          row.description = reader.GetString(description_ord);
        }
        row.attributeSetKey = reader.GetGuid(attributeSetKey_ord);
        row.versionType = reader.GetInt16(versionType_ord);
        row.type = reader.GetInt16(type_ord);
        if (reader.IsDBNull(patientNoteAssessmentTypeFk_ord)) {
          row.patientNoteAssessmentTypeFk = null;
        } else {
          row.patientNoteAssessmentTypeFk = reader.GetGuid(patientNoteAssessmentTypeFk_ord);
        }
        if (reader.IsDBNull(publishDate_ord)) {
          row.publishDate = null;
        } else {
          // publishDate is read with GetDateTimeUtc, while serverChangeDate above goes through
          // DateHelper.ToInstantFromUtc.
          row.publishDate = reader.GetDateTimeUtc(publishDate_ord);
        }
        if (reader.IsDBNull(viewerInfo_ord)) {
          row.viewerInfo = null;
        } else {
          row.viewerInfo = reader.GetString(viewerInfo_ord);
        }
        if (reader.IsDBNull(editorInfo_ord)) {
          row.editorInfo = null;
        } else {
          row.editorInfo = reader.GetString(editorInfo_ord);
        }
        result.Add(row);
      }
      return result;
    }
    #endregion
    #region overridden abstract properties
    protected override string tableName                       { get { return "[AttributeSet]"; } }
    protected override string tableNameAlias                  { get { return "[as]"; } }
    /// <summary>
    /// The columns are qualified with [as], the text tableNameAlias returns and the alias
    /// GetAttributeSets declares in its FROM clause, so all three must change together.
    /// </summary>
    protected override string standardColumns                 { get { return " [as].[id], [as].[name], [as].[isDeleted], [as].[modSyncState], [as].[serverChangeDate], [as].[description], [as].[attributeSetKey], [as].[versionType], [as].[type], [as].[patientNoteAssessmentTypeFk], [as].[publishDate], [as].[viewerInfo], [as].[editorInfo] "; } }
    /// <summary>
    /// Reports the table as soft-deleting, which matches the isDeleted column that insert, update
    /// and the GetAttributeSets join all use.
    /// </summary>
    protected override bool isSoftDelete                      { get { return true; } }
    #endregion
  }
  #endregion
}
