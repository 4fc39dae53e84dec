/*
 * Reads and writes rows of the Wound table as Wound_rowdata objects, using DataAccessBase for
 * commands, the standard select and the query helpers. The select methods narrow the table by
 * patient, by a list of patients, by a missing woundIndex, or by an image capture reached through
 * woundattribute and Series. ReadRows, the override that turns reader records into rows, fills
 * each row from its columns and then derives BaselineDate from the stored date and time zone id
 * using the configured provider. insert and update stamp serverChangeDate from the injected clock
 * onto the row before writing.
 */
namespace Silhouette.DataAccess.Domain
{
    using System;
    using System.Collections.Generic;
    using Silhouette.DataAccess.Domain.RowClasses;
    using NodaTime;
    using Silhouette.DataAccess.Framework;
    using System.Data;
    using System.Linq;

    using Silhouette.DataAccess.Extensions;

    internal abstract class Wound_dataAccess : DataAccessBase<Wound_rowdata>
    {
	    #region Private fields
	    /// <summary>
	    /// Used only when reading, to turn baselineDate and baselineTimeZoneId into BaselineDate.
	    /// It is Tzdb unless the three-argument constructor supplies another provider.
	    /// </summary>
	    private readonly IDateTimeZoneProvider timeZoneProvider;
	    /// <summary>
	    /// Source of the serverChangeDate stamp in insert and update; it is SystemClock.Instance
	    /// when no clock is given.
	    /// </summary>
	    private readonly IClock clock;
        #endregion Private fields

        #region Constructors
        /// <summary>
        /// This constructor replaces the Tzdb time zone provider, which ReadRows needs to build
        /// BaselineDate.
        /// </summary>
        public Wound_dataAccess(IDataAccess dataAccess, IDateTimeZoneProvider timeZoneProvider, IClock clock) : this(dataAccess, clock) 
		{
            // The chained constructor runs first and sets Tzdb, so this assignment overwrites it.
            // A null provider throws here rather than failing later during a read.
            this.timeZoneProvider = timeZoneProvider ?? throw new ArgumentNullException(nameof(timeZoneProvider));
        }

        public Wound_dataAccess(IDataAccess dataAccess, IClock clock = default(IClock)) : base(dataAccess)
        {
            // A null or omitted clock falls back to the system clock, so callers of the
            // two-argument form need not supply one.
            this.clock = clock ?? SystemClock.Instance;
            this.timeZoneProvider = DateTimeZoneProviders.Tzdb;
        }
        #endregion Constructors

        /// <summary>
        /// Default ordering handed to DataAccessBase; SelectByPatient appends the same clause
        /// itself.
        /// </summary>
        protected override string GetGeneralOrderByString()
        {
            return " order by woundIndex ";
        }

	    public int? GetCurrentWoundIndex(Guid patientId)
	    {
		    // MAX returns the highest woundIndex stored for the patient. It counts rows whose
		    // isDeleted is set, skips rows whose woundIndex is NULL, and yields NULL when the
		    // patient has no indexed wound.
		    const string statement = "SELECT MAX(woundIndex) FROM Wound WHERE patientFk = @patientFk";
		    using (var cmd = GetCommand(statement))
		    {
			    cmd.AddParameterWithValue("@patientFk", DbType.Guid, patientId);
			    var result = DoScalarQuery(cmd);
			    return (int?)result;
		    }
	    }

        public List<Wound_rowdata> SelectByPatient(Guid patientId)
        {
            var wherePredicate = "patientFk = @patientFk";
            var statement = GetStandardSelect(false, wherePredicate) + " order by woundIndex ";

            using (var cmd = GetCommand(statement))
            {
                cmd.AddParameterWithValue("@patientFk", DbType.Guid, patientId);

                return doSelectQuery(cmd);
            }
        }

        public List<Wound_rowdata> SelectAll()
        {
            var wherePredicate = string.Empty;
            // No predicate is given, and ordering by patientFk keeps each patient's wounds next to
            // each other.
            var statement = GetStandardSelect(false, wherePredicate) + " order by patientFk ";

            using (var cmd = GetCommand(statement))
            {
                return doSelectQuery(cmd);
            }
        }

        public Wound_rowdata SelectByImageCapture(Guid imageCaptureId)
        {
            // {1} {2} expands to [Wound] [w], the alias that standardColumns relies on. The joins
            // walk from the image capture through woundattribute and Series back to its wound.
            var statement = string.Format("SELECT {0} FROM {1} {2} INNER JOIN Series on Series.woundFk = {2}.id inner join woundattribute wa on wa.seriesFk = Series.id inner join imagecapture ic on ic.woundattributeFk = wa.id where ic.id = @ImageCaptureId",
                standardColumns, tableName, tableNameAlias);

            using (var cmd = GetCommand(statement))
            {
                cmd.AddParameterWithValue("@ImageCaptureId", DbType.Guid, imageCaptureId);
                return doSelectOneQuery(cmd);
            }
        }

        public List<Wound_rowdata> SelectAllUnassigned()
        {
            // Picks wounds that have no woundIndex yet. They are ordered by patient and then by
            // ascending serverChangeDate, so each patient's earliest change comes first.
            var wherePredicate = "woundIndex IS NULL";
            var statement = GetStandardSelect(false, wherePredicate) + " order by patientFk, serverChangeDate ";

            using (var cmd = GetCommand(statement))
            {
                return doSelectQuery(cmd);
            }
        }

        public List<Wound_rowdata> SelectWoundsForPatients(List<Guid> patientIds)
        {
	        var wherePredicate =
		        $"patientFk IN ({string.Join(",", patientIds.Select(value => $"'{value}'"))})";
	        var statement = GetStandardSelect(false, wherePredicate);

            using (var cmd = GetCommand(statement))
            {
                return doSelectQuery(cmd);
            }
        }

        public void insert(Wound_rowdata row)
        {
            // The stamp is written onto the caller's row before the command is built, so the
            // object holds the value that goes into serverChangeDate.
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is not in the column list, so insert does not write the row's
            // modSyncState.
            const string statement = "insert [Wound] (id, [patientFk], [serverChangeDate], [isDeleted], [anatomyFk], [auxText], [woundIndex], " +
                                     "[lastCentralChangeDate], [baselineDate], [baselineTimeZoneId]) " +
                                     "values(@id, @patientFk, @serverChangeDate, @isDeleted, @anatomyFk, @auxText, @woundIndex, @lastCentralChangeDate, @baselineDate, @baselineTimeZoneId)";

            using (var cmd = GetCommand(statement))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id );
                cmd.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk) );
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc() );
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted) );					cmd.AddParameterWithValue("@anatomyFk", DbType.Guid, nullForNothing(row.anatomyFk) );					cmd.AddParameterWithValue("@auxText", DbType.String, nullForNothing(row.auxText) );					cmd.AddParameterWithValue("@woundIndex", DbType.Int32, nullForNothing(row.woundIndex) );					cmd.AddParameterWithValue("@lastCentralChangeDate", DbType.DateTime, nullForNothing(row.lastCentralChangeDate) );					cmd.AddParameterWithValue("@baselineDate", DbType.DateTimeOffset, nullForNothing(row.baselineDate) );					cmd.AddParameterWithValue("@baselineTimeZoneId", DbType.String, nullForNothing(row.baselineTimeZoneId) );
            
                DoQuery(cmd);
            }
        }

        public void update(Wound_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();

            const string statement = "update [Wound] set " +
                                     "[patientFk] = @patientFk, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [anatomyFk] = @anatomyFk, [auxText] = @auxText, [woundIndex] = @woundIndex, [lastCentralChangeDate] = @lastCentralChangeDate, [baselineDate] = @baselineDate, [baselineTimeZoneId] = @baselineTimeZoneId " + 
                                     " where id = @id";

            using (var cmd = GetCommand(statement))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id );
                cmd.AddParameterWithValue("@patientFk", DbType.Guid, nullForNothing(row.patientFk) );
                // A row whose state is New keeps New, and any other state is stored as Changed.
                // Only the database value is set this way; row.modSyncState itself is left as it
                // was.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState==(int)ModSyncState.New? (int)ModSyncState.New : (int)ModSyncState.Changed));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc() );
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted) );					cmd.AddParameterWithValue("@anatomyFk", DbType.Guid, nullForNothing(row.anatomyFk) );					cmd.AddParameterWithValue("@auxText", DbType.String, nullForNothing(row.auxText) );					cmd.AddParameterWithValue("@woundIndex", DbType.Int32, nullForNothing(row.woundIndex) );					cmd.AddParameterWithValue("@lastCentralChangeDate", DbType.DateTime, nullForNothing(row.lastCentralChangeDate) );					cmd.AddParameterWithValue("@baselineDate", DbType.DateTimeOffset, nullForNothing(row.baselineDate) );					cmd.AddParameterWithValue("@baselineTimeZoneId", DbType.String, nullForNothing(row.baselineTimeZoneId) );
                
                DoQuery(cmd);
            }
        }

        #region Helper methods
        /// <summary>
        /// Column ordinals are looked up once before the loop and reused for every record. A
        /// missing column therefore throws at its GetOrdinal call even when the reader has no rows.
        /// </summary>
        protected override List<Wound_rowdata> ReadRows( IDataReader reader) 
        {
            var result = new List<Wound_rowdata>();
            var ordinalList = new List<Tuple<string, int>>();
	 
	 	    int idOrdinal = reader.GetOrdinal("id");
		    int patientFkOrdinal = reader.GetOrdinal("patientFk");
		    int modSyncStateOrdinal = reader.GetOrdinal("modSyncState");
		    int serverChangeDateOrdinal = reader.GetOrdinal("serverChangeDate");
		    int isDeletedOrdinal = reader.GetOrdinal("isDeleted");
		    int anatomyFkOrdinal = reader.GetOrdinal("anatomyFk");
		    int auxTextOrdinal = reader.GetOrdinal("auxText");
		    int woundIndexOrdinal = reader.GetOrdinal("woundIndex");
		    int lastCentralChangeDateOrdinal = reader.GetOrdinal("lastCentralChangeDate");
		    int baselineDateOrdinal = reader.GetOrdinal("baselineDate");
		    int baselineTimeZoneIdOrdinal = reader.GetOrdinal("baselineTimeZoneId");

            while (reader.Read())
            {
		        var id = reader.GetGuid(idOrdinal);
		        var modSyncState = reader.GetInt32(modSyncStateOrdinal);
		        var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDateOrdinal));
		        bool isDeleted = reader.GetBoolean(isDeletedOrdinal);
		        		        // The constructor takes only id, sync state and change date; the
		        		        // remaining columns are copied onto the row afterwards.
		        		        var row = new Wound_rowdata(id, modSyncState , serverChangeDate);
		        row.patientFk = reader.GetGuid( patientFkOrdinal );
		        row.isDeleted = reader.GetBoolean( isDeletedOrdinal );
		        row.anatomyFk = reader.GetGuid( anatomyFkOrdinal );
		        row.auxText = reader.GetString( auxTextOrdinal );
		        // woundIndex is the only column checked with IsDBNull, and it gives null for
		        // wounds not yet indexed. The other columns are read directly.
		        row.woundIndex = reader.IsDBNull( woundIndexOrdinal ) ? (int ?)null : reader.GetInt32( woundIndexOrdinal );
		        row.lastCentralChangeDate = reader.GetDateTimeUtc( lastCentralChangeDateOrdinal );
		        row.baselineDate = reader.GetDateTimeOffset( baselineDateOrdinal );
		        row.baselineTimeZoneId = reader.GetString( baselineTimeZoneIdOrdinal );
		        // This must run after baselineDate and baselineTimeZoneId are set, because
		        // BaselineDate is built from them.
		        ReadAdditionalProperties(reader, row, ordinalList);

                result.Add(row);
            }

            return result;
        }

	    private void ReadAdditionalProperties(IDataReader reader, Wound_rowdata row, List<Tuple<string, int>> ordinalList)
	    {
		    // Combines the stored offset date with its time zone id through timeZoneProvider,
		    // which is why the provider is set in both constructors before any read.
		    row.BaselineDate = DateHelper.FromDatabase(timeZoneProvider, row.baselineDate, row.baselineTimeZoneId);
	    }

	    #endregion Helper methods

	    #region SQL string properties
	    protected override string tableName { get { return "[Wound]"; } }
	    protected override string tableNameAlias { get { return "[w]"; } }
        /// <summary>
        /// Every column is prefixed with the [w] alias, so any statement using these columns must
        /// alias [Wound] as [w], as SelectByImageCapture does.
        /// </summary>
        protected override string standardColumns { get { return " [w].[id], [w].[patientFk], [w].[modSyncState], [w].[serverChangeDate], [w].[isDeleted], [w].[anatomyFk], [w].[auxText], [w].[woundIndex], [w].[lastCentralChangeDate], [w].[baselineDate], [w].[baselineTimeZoneId] "; } }
        protected override bool isSoftDelete { get { return true; } } 
        #endregion SQL string properties
    }
}
