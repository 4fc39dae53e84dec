/*
 * Maps rows of the DetectedFiducial table, which holds an image capture link, two edge points, a
 * center point, a points blob and the shared sync and deletion columns, to and from
 * DetectedFiducial_rowdata. Insert and update stamp the row's serverChangeDate from the injected
 * clock, bind every column as a parameter and run the command through DoQuery. ReadRows turns a
 * reader's result set back into row objects. Reads depend on standardColumns selecting every name
 * ReadRows looks up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using NodaTime;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Domain {
	internal abstract class DetectedFiducial_dataAccess : DataAccessBase<DetectedFiducial_rowdata> {

		#region Constructors

		/// <summary>
		/// Source of serverChangeDate stamps; each insert and update reads it once, before building
		/// its command.
		/// </summary>
		private readonly NodaTime.IClock clock;

		/// <summary>
		/// A null clock argument falls back to SystemClock.Instance, so a caller can pass another
		/// IClock, such as a fixed one, to make the stamps predictable.
		/// </summary>
		public DetectedFiducial_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess) {
			this.clock = (clock ?? SystemClock.Instance);
		}
		#endregion

		#region Methods

		public void insert(DetectedFiducial_rowdata row)
		{
			// The truncated instant is written back onto the row before the command runs, so the
			// caller's row holds the same serverChangeDate that is sent as a UTC DateTime. Insert
			// sends no modSyncState, so the row's own sync state is not stored here.
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string sql = "insert [DetectedFiducial] (id, [imageCaptureFk], [edge1X], [edge1Y], [edge2X], [edge2Y], [centerX], [centerY], [points], [serverChangeDate], [isDeleted]) values(@id, @imageCaptureFk, @edge1X, @edge1Y, @edge2X, @edge2Y, @centerX, @centerY, @points, @serverChangeDate, @isDeleted)";
			
			using (var command = GetCommand(sql)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@imageCaptureFk", DbType.Guid, nullForNothing(row.imageCaptureFk));
				command.AddParameterWithValue("@edge1X", DbType.Double, nullForNothing(row.edge1X));
				command.AddParameterWithValue("@edge1Y", DbType.Double, nullForNothing(row.edge1Y));
				command.AddParameterWithValue("@edge2X", DbType.Double, nullForNothing(row.edge2X));
				command.AddParameterWithValue("@edge2Y", DbType.Double, nullForNothing(row.edge2Y));
				command.AddParameterWithValue("@centerX", DbType.Double, nullForNothing(row.centerX));
				command.AddParameterWithValue("@centerY", DbType.Double, nullForNothing(row.centerY));
				command.AddParameterWithValue("@points", DbType.Binary, nullForNothing(row.points));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(command);
			}
			
		}

		public void update(DetectedFiducial_rowdata row)
		{
			row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
			string sql = "update [DetectedFiducial] set [imageCaptureFk] = @imageCaptureFk, [edge1X] = @edge1X, [edge1Y] = @edge1Y, [edge2X] = @edge2X, [edge2Y] = @edge2Y, [centerX] = @centerX, [centerY] = @centerY, [points] = @points, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted  where id = @id";
			
			using (var command = GetCommand(sql)) {
				command.AddParameterWithValue("@id", DbType.Guid, row.id);
				command.AddParameterWithValue("@imageCaptureFk", DbType.Guid, nullForNothing(row.imageCaptureFk));
				command.AddParameterWithValue("@edge1X", DbType.Double, nullForNothing(row.edge1X));
				command.AddParameterWithValue("@edge1Y", DbType.Double, nullForNothing(row.edge1Y));
				command.AddParameterWithValue("@edge2X", DbType.Double, nullForNothing(row.edge2X));
				command.AddParameterWithValue("@edge2Y", DbType.Double, nullForNothing(row.edge2Y));
				command.AddParameterWithValue("@centerX", DbType.Double, nullForNothing(row.centerX));
				command.AddParameterWithValue("@centerY", DbType.Double, nullForNothing(row.centerY));
				command.AddParameterWithValue("@points", DbType.Binary, nullForNothing(row.points));
				// A row that is still New stays New, and every other sync state is written as
				// Changed. For example, a row read back with Changed, or with any value that is
				// not New, is stored as Changed.
				command.AddParameterWithValue("@modSyncState", DbType.Int32, (row.modSyncState == (int)ModSyncState.New ? (int)ModSyncState.New : (int)ModSyncState.Changed));
				command.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
				command.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
				DoQuery(command);
			}
			
		}

		protected override List<DetectedFiducial_rowdata> ReadRows(IDataReader reader)
		{
			var results = new List<DetectedFiducial_rowdata>();
			// Ordinals are looked up by name once, before the loop, so the order of
			// standardColumns does not matter. Each name here must be among the selected columns,
			// or GetOrdinal fails.
			int id_colOrd = reader.GetOrdinal("id");
			int imageCaptureFk_colOrd = reader.GetOrdinal("imageCaptureFk");
			int edge1X_colOrd = reader.GetOrdinal("edge1X");
			int edge1Y_colOrd = reader.GetOrdinal("edge1Y");
			int edge2X_colOrd = reader.GetOrdinal("edge2X");
			int edge2Y_colOrd = reader.GetOrdinal("edge2Y");
			int centerX_colOrd = reader.GetOrdinal("centerX");
			int centerY_colOrd = reader.GetOrdinal("centerY");
			int points_colOrd = reader.GetOrdinal("points");
			int modSyncState_colOrd = reader.GetOrdinal("modSyncState");
			int serverChangeDate_colOrd = reader.GetOrdinal("serverChangeDate");
			int isDeleted_colOrd = reader.GetOrdinal("isDeleted");
			var foreignTableColumnIndexList = new List<Tuple<String, Int32>>();
			
			while(reader.Read())
			{
				var id = reader.GetGuid(id_colOrd);
				var modSyncState = (ModSyncState)reader.GetInt32(modSyncState_colOrd);
				// The stored DateTime is passed to DateHelper.ToInstantFromUtc to get an Instant,
				// matching the ToDateTimeUtc used when writing.
				var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(serverChangeDate_colOrd));
				var isDeleted = reader.GetBoolean(isDeleted_colOrd);
				// The constructor takes only id, sync state as an int and serverChangeDate; the
				// other columns are copied onto the row afterwards.
				var row = new DetectedFiducial_rowdata(id, (int)modSyncState, serverChangeDate);
				row.imageCaptureFk = reader.GetGuid(imageCaptureFk_colOrd);
				row.edge1X = reader.GetDouble(edge1X_colOrd);
				row.edge1Y = reader.GetDouble(edge1Y_colOrd);
				row.edge2X = reader.GetDouble(edge2X_colOrd);
				row.edge2Y = reader.GetDouble(edge2Y_colOrd);
				row.centerX = reader.GetDouble(centerX_colOrd);
				row.centerY = reader.GetDouble(centerY_colOrd);
				row.points = getBytes(reader, points_colOrd);
				row.isDeleted = reader.GetBoolean(isDeleted_colOrd);
				results.Add(row);
			}
			return results;
		}

		#endregion

		#region Concrete

		/// <summary>
		/// These overrides are read by DataAccessBase. standardColumns qualifies each column with
		/// the [df] alias and is padded with spaces on both sides, so text joined to it stays
		/// separated.
		/// </summary>
		protected override string tableName { get { return "[DetectedFiducial]"; }}
		protected override string tableNameAlias { get { return "[df]"; }}
		protected override string standardColumns { get { return " [df].[id], [df].[imageCaptureFk], [df].[edge1X], [df].[edge1Y], [df].[edge2X], [df].[edge2Y], [df].[centerX], [df].[centerY], [df].[points], [df].[modSyncState], [df].[serverChangeDate], [df].[isDeleted] "; }}

		/// <summary>
		/// True for this table, which carries an isDeleted column that both writes and ReadRows
		/// handle.
		/// </summary>
		protected override bool isSoftDelete { get { return true; }}
		
		#endregion
	}
}
