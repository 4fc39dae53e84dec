/*
 * Maps rows of the Outline table to Outline_rowdata objects and back. A caller constructs it with
 * a data-access object and, optionally, a clock. insert and update stamp serverChangeDate from
 * that clock onto the row and then run a parameterised SQL statement. SelectByImageCaptureId
 * builds a SELECT from standardColumns, tableName and tableNameAlias, and hands the command to the
 * base class, which returns rows produced by ReadRows. The property overrides at the end describe
 * the table so the base class and this class build matching SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    /// <summary> Class that carries out database access on the Outline table. </summary>
    [SuppressMessage("ReSharper", "UseNameofExpression")]
    internal abstract class Outline_dataAccess : DataAccessBase<Outline_rowdata>
    {
        /// <summary>
        /// Source of the serverChangeDate stamps. It is fixed at construction, so every insert and
        /// update from one instance reads the same clock.
        /// </summary>
        private readonly IClock clock;

        #region SELECT 

        /// <summary>
        /// Returns the outlines linked to one image capture, or an empty list when none match. The
        /// SELECT is built from the same column list and alias that ReadRows expects, so the two
        /// must stay in step.
        /// </summary>
        public List<Outline_rowdata> SelectByImageCaptureId(Guid imageCaptureId)
        {
            var sb = new StringBuilder($" SELECT {standardColumns} FROM {tableName} {tableNameAlias}");
            // The explicit isDeleted = 0 filter drops soft-deleted outlines. A row whose isDeleted
            // is true is never returned here, even though it stays in the table.
            sb.Append(" WHERE ImageCaptureFk = @imageCaptureId and isDeleted = 0");
            using (var cmd = GetCommand(sb.ToString()))
            {
                // The id is bound as a Guid parameter rather than written into the SQL text.
                cmd.AddParameterWithValue("@imageCaptureId", DbType.Guid, imageCaptureId);
                return doSelectQuery(cmd);
            }
        }

        #endregion

        #region stored proc

        /// <summary>
        /// When no clock is given, the NodaTime system clock is used. Passing a fixed clock makes
        /// the serverChangeDate written by insert and update predictable.
        /// </summary>
        public Outline_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        #endregion

        #region insert

        public void insert(Outline_rowdata row)
        {
            // set serverchangedate
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            // The column list has no modSyncState. An inserted row gets whatever value the
            // database supplies for it, while update always writes it.
            const string query = @"insert [Outline] (id, [points], [pointCount], [area], [perimeter], [lengthAxis_length], [lengthAxis_location], [widthAxis_length], [widthAxis_location], [island], [serverChangeDate], [isDeleted], [imageCaptureFk], [maxDepth], [avgDepth], [volume], [axisExtentMethod]) values(@id, @points, @pointCount, @area, @perimeter, @lengthAxis_length, @lengthAxis_location, @widthAxis_length, @widthAxis_location, @island, @serverChangeDate, @isDeleted, @imageCaptureFk, @maxDepth, @avgDepth, @volume, @axisExtentMethod)";
            using (var cmd = GetCommand(query))
            {
                // id is bound as it stands, with no nullForNothing wrapping, unlike the optional
                // columns below.
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@points", DbType.Binary, nullForNothing(row.points));
                cmd.AddParameterWithValue("@pointCount", DbType.Int16, nullForNothing(row.pointCount));
                cmd.AddParameterWithValue("@area", DbType.Double, nullForNothing(row.area));
                cmd.AddParameterWithValue("@perimeter", DbType.Double, nullForNothing(row.perimeter));
                cmd.AddParameterWithValue("@lengthAxis_length", DbType.Double, nullForNothing(row.lengthAxis_length));
                cmd.AddParameterWithValue("@lengthAxis_location", DbType.Binary, nullForNothing(row.lengthAxis_location));
                cmd.AddParameterWithValue("@widthAxis_length", DbType.Double, nullForNothing(row.widthAxis_length));
                cmd.AddParameterWithValue("@widthAxis_location", DbType.Binary, nullForNothing(row.widthAxis_location));
                cmd.AddParameterWithValue("@island", DbType.Boolean, nullForNothing(row.island));
                // serverChangeDate is sent as a UTC DateTime built from the Instant stamped above.
                // It is not taken from anything the caller set, because the stamp overwrites the
                // row's value first.
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@imageCaptureFk", DbType.Guid, nullForNothing(row.imageCaptureFk));
                cmd.AddParameterWithValue("@maxDepth", DbType.Double, nullForNothing(row.maxDepth));
                cmd.AddParameterWithValue("@avgDepth", DbType.Double, nullForNothing(row.avgDepth));
                cmd.AddParameterWithValue("@volume", DbType.Double, nullForNothing(row.volume));
                cmd.AddParameterWithValue("@axisExtentMethod", DbType.Int16, nullForNothing(row.axisExtentMethod));
                DoQuery(cmd);
            }

        }
        #endregion

        #region update

        /// <summary>
        /// Overwrites every column of the row whose id matches row.id. If no row has that id, the
        /// statement matches nothing. The new serverChangeDate is written back onto the passed row
        /// before the query runs, so the caller's object holds it even if the query then fails.
        /// </summary>
        public void update(Outline_rowdata row)
        {
            row.serverChangeDate = clock.GetCurrentInstant().TruncateToCentiseconds();
            const string query = @"update [Outline] set [points] = @points, [pointCount] = @pointCount, [area] = @area, [perimeter] = @perimeter, [lengthAxis_length] = @lengthAxis_length, [lengthAxis_location] = @lengthAxis_location, [widthAxis_length] = @widthAxis_length, [widthAxis_location] = @widthAxis_location, [island] = @island, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [isDeleted] = @isDeleted, [imageCaptureFk] = @imageCaptureFk, [maxDepth] = @maxDepth, [avgDepth] = @avgDepth, [volume] = @volume, [axisExtentMethod] = @axisExtentMethod  where id = @id";
            using (var cmd = GetCommand(query))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@points", DbType.Binary, nullForNothing(row.points));
                cmd.AddParameterWithValue("@pointCount", DbType.Int16, nullForNothing(row.pointCount));
                cmd.AddParameterWithValue("@area", DbType.Double, nullForNothing(row.area));
                cmd.AddParameterWithValue("@perimeter", DbType.Double, nullForNothing(row.perimeter));
                cmd.AddParameterWithValue("@lengthAxis_length", DbType.Double, nullForNothing(row.lengthAxis_length));
                cmd.AddParameterWithValue("@lengthAxis_location", DbType.Binary, nullForNothing(row.lengthAxis_location));
                cmd.AddParameterWithValue("@widthAxis_length", DbType.Double, nullForNothing(row.widthAxis_length));
                cmd.AddParameterWithValue("@widthAxis_location", DbType.Binary, nullForNothing(row.widthAxis_location));
                cmd.AddParameterWithValue("@island", DbType.Boolean, nullForNothing(row.island));
                // Any modSyncState other than 2 is written as 1. For example, 0 becomes 1, 3
                // becomes 1, and only 2 is kept as 2.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@isDeleted", DbType.Boolean, nullForNothing(row.isDeleted));
                cmd.AddParameterWithValue("@imageCaptureFk", DbType.Guid, nullForNothing(row.imageCaptureFk));
                cmd.AddParameterWithValue("@maxDepth", DbType.Double, nullForNothing(row.maxDepth));
                cmd.AddParameterWithValue("@avgDepth", DbType.Double, nullForNothing(row.avgDepth));
                cmd.AddParameterWithValue("@volume", DbType.Double, nullForNothing(row.volume));
                cmd.AddParameterWithValue("@axisExtentMethod", DbType.Int16, nullForNothing(row.axisExtentMethod));
                DoQuery(cmd);
            }

        }
        #endregion

        #region ReadRows

        /// <summary>
        /// Turns a reader positioned before its first row into a list of Outline_rowdata, one per
        /// row, in reader order. It returns an empty list when the reader has no rows.
        /// </summary>
        protected override List<Outline_rowdata> ReadRows(IDataReader reader)
        {
            var __items = new List<Outline_rowdata>();
            // Column positions are looked up by name once, before the loop, so the SELECT's column
            // order does not matter. If a named column is missing, GetOrdinal fails before any row
            // is read.
            var __idColumn = reader.GetOrdinal("id");
            var __pointsColumn = reader.GetOrdinal("points");
            var __pointCountColumn = reader.GetOrdinal("pointCount");
            var __areaColumn = reader.GetOrdinal("area");
            var __perimeterColumn = reader.GetOrdinal("perimeter");
            var __lengthAxis_lengthColumn = reader.GetOrdinal("lengthAxis_length");
            var __lengthAxis_locationColumn = reader.GetOrdinal("lengthAxis_location");
            var __widthAxis_lengthColumn = reader.GetOrdinal("widthAxis_length");
            var __widthAxis_locationColumn = reader.GetOrdinal("widthAxis_location");
            var __islandColumn = reader.GetOrdinal("island");
            var __modSyncStateColumn = reader.GetOrdinal("modSyncState");
            var __serverChangeDateColumn = reader.GetOrdinal("serverChangeDate");
            var __isDeletedColumn = reader.GetOrdinal("isDeleted");
            var __imageCaptureFkColumn = reader.GetOrdinal("imageCaptureFk");
            var __maxDepthColumn = reader.GetOrdinal("maxDepth");
            var __avgDepthColumn = reader.GetOrdinal("avgDepth");
            var __volumeColumn = reader.GetOrdinal("volume");
            var __axisExtentMethodColumn = reader.GetOrdinal("axisExtentMethod");
            while (reader.Read())
            {
                // id, modSyncState and serverChangeDate go through the constructor. All other
                // fields are assigned afterwards.
                var __id = reader.GetGuid(__idColumn);
                var __modSyncState = reader.GetInt32(__modSyncStateColumn);
                var __serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(__serverChangeDateColumn));
                var __o = new Outline_rowdata(__id, __modSyncState, __serverChangeDate);
                // points and pointCount are read without an IsDBNull check, so the code treats
                // these columns as always holding a value.
                __o.points = getBytes(reader, __pointsColumn);
                __o.pointCount = reader.GetInt16(__pointCountColumn);
                // Each optional column follows this pattern: a database NULL becomes a null field,
                // and anything else is read with the typed getter. For example, a NULL area gives
                // area == null, and 12.5 gives area == 12.5.
                if (reader.IsDBNull(__areaColumn))
                {
                    __o.area = null;
                } else {
                    __o.area = reader.GetDouble(__areaColumn);
                }
                if (reader.IsDBNull(__perimeterColumn))
                {
                    __o.perimeter = null;
                } else {
                    __o.perimeter = reader.GetDouble(__perimeterColumn);
                }
                if (reader.IsDBNull(__lengthAxis_lengthColumn))
                {
                    __o.lengthAxis_length = null;
                } else {
                    __o.lengthAxis_length = reader.GetDouble(__lengthAxis_lengthColumn);
                }
                if (reader.IsDBNull(__lengthAxis_locationColumn))
                {
                    __o.lengthAxis_location = null;
                } else {
                    // lengthAxis_location and widthAxis_location are binary columns read through
                    // getBytes, the same helper used for points.
                    __o.lengthAxis_location = getBytes(reader, __lengthAxis_locationColumn);
                }
                if (reader.IsDBNull(__widthAxis_lengthColumn))
                {
                    __o.widthAxis_length = null;
                } else {
                    __o.widthAxis_length = reader.GetDouble(__widthAxis_lengthColumn);
                }
                if (reader.IsDBNull(__widthAxis_locationColumn))
                {
                    __o.widthAxis_location = null;
                } else {
                    __o.widthAxis_location = getBytes(reader, __widthAxis_locationColumn);
                }
                // island, isDeleted and imageCaptureFk are read directly with no NULL check.
                __o.island = reader.GetBoolean(__islandColumn);
                __o.isDeleted = reader.GetBoolean(__isDeletedColumn);
                __o.imageCaptureFk = reader.GetGuid(__imageCaptureFkColumn);
                if (reader.IsDBNull(__maxDepthColumn))
                {
                    __o.maxDepth = null;
                } else {
                    __o.maxDepth = reader.GetDouble(__maxDepthColumn);
                }
                if (reader.IsDBNull(__avgDepthColumn))
                {
                    __o.avgDepth = null;
                } else {
                    __o.avgDepth = reader.GetDouble(__avgDepthColumn);
                }
                if (reader.IsDBNull(__volumeColumn))
                {
                    __o.volume = null;
                } else {
                    __o.volume = reader.GetDouble(__volumeColumn);
                }
                if (reader.IsDBNull(__axisExtentMethodColumn))
                {
                    __o.axisExtentMethod = null;
                } else {
                    // Read as Int16, matching the DbType.Int16 that insert and update use for this
                    // column.
                    __o.axisExtentMethod = reader.GetInt16(__axisExtentMethodColumn);
                }
                __items.Add(__o);
            }
            return __items;
        }
        #endregion

        #region 

        protected override string tableName => "[Outline]";
        /// <summary>
        /// The alias must match the [o] prefix used in standardColumns, or the generated SELECT
        /// would reference an unknown alias.
        /// </summary>
        protected override string tableNameAlias => "[o]";

        /// <summary>
        /// The same 18 columns that ReadRows looks up by name. Adding a column to ReadRows without
        /// adding it here makes GetOrdinal fail.
        /// </summary>
        protected override string standardColumns => " [o].[id], [o].[points], [o].[pointCount], [o].[area], [o].[perimeter], [o].[lengthAxis_length], [o].[lengthAxis_location], [o].[widthAxis_length], [o].[widthAxis_location], [o].[island], [o].[modSyncState], [o].[serverChangeDate], [o].[isDeleted], [o].[imageCaptureFk], [o].[maxDepth], [o].[avgDepth], [o].[volume], [o].[axisExtentMethod] ";

        /// <summary>
        /// Reports to the base class that this table uses soft deletion, which fits the isDeleted
        /// column and the isDeleted = 0 filter above.
        /// </summary>
        protected override bool isSoftDelete => true;
        #endregion
    }
}
