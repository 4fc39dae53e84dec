/*
 * Reads and writes ImageCaptureValidation rows, each holding an attributeTypeFk and optional
 * integer min and max pairs named image, ruler and outline. Three query methods fetch rows by
 * attribute type, by attribute set, or by assessment type version, and all hand their command to
 * doSelectQuery. The latter two join through AttributeType and AttributeSet and skip deleted
 * links. insert and update stamp serverChangeDate from the clock before writing, and ReadRows maps
 * each nullable column to null or an int.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Extensions;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Abstract; a derived class builds on it, while this class fixes the table, alias and column
    /// mapping.
    /// </summary>
    internal abstract class ImageCaptureValidation_dataAccess : DataAccessBase<ImageCaptureValidation_rowdata>
    {
        private readonly IClock clock;
        public List<ImageCaptureValidation_rowdata> GetByAttributeType(Guid attributeTypeId)
        {
            var sql = this.GetStandardSelect(false, "attributeTypeFk = @AttributeTypeId");

            using (var cmd = this.GetCommand(sql))
            {
                cmd.AddParameterWithValue("@AttributeTypeId", DbType.Guid, attributeTypeId);
                return this.doSelectQuery(cmd);
            }
        }

        public List<ImageCaptureValidation_rowdata> SelectByAssessmentTypeVersion(Guid assessmentTypeVersionId)
        {
            // Walks from validation to attribute type to attribute set to
            // AttributeSetAssessmentTypeVersion and keeps rows whose set is linked to the given
            // version; rows reached only through a deleted attribute type, set or link are left
            // out. If one set is linked to the version by more than one live link, its validations
            // come back once per link.
            string sql = @"select icv.* from ImageCaptureValidation icv
          inner join attributetype at on at.id = icv.attributeTypeFk
          inner join attributeSet atts on atts.id = at.attributeSetFk
          inner join AttributeSetAssessmentTypeVersion asa ON atts.id = asa.attributeSetFk
          where asa.assessmentTypeVersionFk = @assessmenttypeversion and atts.isdeleted = 0 and at.isdeleted = 0 and asa.isdeleted = 0";
            using (var cmd = this.GetCommand(sql))
            {
                cmd.AddParameterWithValue("@assessmenttypeversion", DbType.Guid, assessmentTypeVersionId);
                return this.doSelectQuery(cmd);
            }
        }

        public List<ImageCaptureValidation_rowdata> SelectByAttributeSet(Guid attributeSetId)
        {
            // Same chain as SelectByAssessmentTypeVersion without the version link: it returns
            // rows for the given set whose attribute type and set are both not deleted. icv.*
            // yields every column ReadRows looks up.
            string sql = @"select icv.* from ImageCaptureValidation icv
          inner join attributetype at on at.id = icv.attributeTypeFk
          inner join attributeSet atts on atts.id = at.attributeSetFk
          where atts.id = @attributeSet and atts.isdeleted = 0 and at.isdeleted = 0";
            using (var cmd = this.GetCommand(sql))
            {
                cmd.AddParameterWithValue("@attributeSet", DbType.Guid, attributeSetId);
                return this.doSelectQuery(cmd);
            }
        }

        /// <summary>
        /// Uses SystemClock.Instance unless a clock is supplied; the clock is read only by insert
        /// and update.
        /// </summary>
        public ImageCaptureValidation_dataAccess(IDataAccess dataAccess, IClock clock = null) : base(dataAccess)
        {
            this.clock = clock ?? SystemClock.Instance;
        }

        /// <summary>
        /// The row's serverChangeDate is replaced before the command runs, so the caller sees the
        /// new stamp even if DoQuery throws.
        /// </summary>
        public void insert(ImageCaptureValidation_rowdata row)
        {
            // Use NodaTime, truncate to centiseconds to match SqlServer precision (3.33ms = 4dp)
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();

            // modSyncState is not inserted, so its first value comes from the table.
            string sql = "insert [ImageCaptureValidation] (id, [attributeTypeFk], [imageMin], [imageMax], [rulerMin], [rulerMax], [serverChangeDate], [outlineMin], [outlineMax]) values(@id, @attributeTypeFk, @imageMin, @imageMax, @rulerMin, @rulerMax, @serverChangeDate, @outlineMin, @outlineMax)";
            using (var cmd = this.GetCommand(sql))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@attributeTypeFk", DbType.Guid, this.nullForNothing(row.attributeTypeFk));
                // The six min and max values are nullable ints; each is passed through
                // nullForNothing like the other optional fields.
                cmd.AddParameterWithValue("@imageMin", DbType.Int32, this.nullForNothing(row.imageMin));
                cmd.AddParameterWithValue("@imageMax", DbType.Int32, this.nullForNothing(row.imageMax));
                cmd.AddParameterWithValue("@rulerMin", DbType.Int32, this.nullForNothing(row.rulerMin));
                cmd.AddParameterWithValue("@rulerMax", DbType.Int32, this.nullForNothing(row.rulerMax));
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@outlineMin", DbType.Int32, this.nullForNothing(row.outlineMin));
                cmd.AddParameterWithValue("@outlineMax", DbType.Int32, this.nullForNothing(row.outlineMax));
                DoQuery(cmd);
            }
        }

        /// <summary>
        /// Overwrites every data column for the matching id; the row's values replace what is
        /// stored.
        /// </summary>
        public void update(ImageCaptureValidation_rowdata row)
        {
            // Use NodaTime, truncate to centiseconds to match SqlServer precision (3.33ms = 4dp)
            row.serverChangeDate = this.clock.GetCurrentInstant().TruncateToCentiseconds();

            string sql = "update [ImageCaptureValidation] set [attributeTypeFk] = @attributeTypeFk, [imageMin] = @imageMin, [imageMax] = @imageMax, [rulerMin] = @rulerMin, [rulerMax] = @rulerMax, [modSyncState] = @modSyncState, [serverChangeDate] = @serverChangeDate, [outlineMin] = @outlineMin, [outlineMax] = @outlineMax " +
                            " where id = @id";
            using (var cmd = this.GetCommand(sql))
            {
                cmd.AddParameterWithValue("@id", DbType.Guid, row.id);
                cmd.AddParameterWithValue("@attributeTypeFk", DbType.Guid, this.nullForNothing(row.attributeTypeFk));
                cmd.AddParameterWithValue("@imageMin", DbType.Int32, this.nullForNothing(row.imageMin));
                cmd.AddParameterWithValue("@imageMax", DbType.Int32, this.nullForNothing(row.imageMax));
                cmd.AddParameterWithValue("@rulerMin", DbType.Int32, this.nullForNothing(row.rulerMin));
                cmd.AddParameterWithValue("@rulerMax", DbType.Int32, this.nullForNothing(row.rulerMax));
                // Keeps 2 as 2 and writes every other value as 1; for example, a row read with 0
                // is saved as 1.
                cmd.AddParameterWithValue("@modSyncState", DbType.Int32, row.modSyncState == 2 ? 2 : 1);
                cmd.AddParameterWithValue("@serverChangeDate", DbType.DateTime, row.serverChangeDate.ToDateTimeUtc());
                cmd.AddParameterWithValue("@outlineMin", DbType.Int32, this.nullForNothing(row.outlineMin));
                cmd.AddParameterWithValue("@outlineMax", DbType.Int32, this.nullForNothing(row.outlineMax));
                DoQuery(cmd);
            }
        }

        /// <summary>
        /// All ten ordinals are looked up before reading, so a query missing any of these columns
        /// fails at GetOrdinal.
        /// </summary>
        protected override List<ImageCaptureValidation_rowdata> ReadRows(IDataReader reader)
        {
            List<ImageCaptureValidation_rowdata> list = new List<ImageCaptureValidation_rowdata>();
            int orident = reader.GetOrdinal("id");
            int oriattributeTypeFk = reader.GetOrdinal("attributeTypeFk");
            int oriimageMin = reader.GetOrdinal("imageMin");
            int oriimageMax = reader.GetOrdinal("imageMax");
            int orirulerMin = reader.GetOrdinal("rulerMin");
            int orirulerMax = reader.GetOrdinal("rulerMax");
            int oriModSyncState = reader.GetOrdinal("modSyncState");
            int oriserverChangeDate = reader.GetOrdinal("serverChangeDate");
            int oroutlineMin = reader.GetOrdinal("outlineMin");
            int oroutlineMax = reader.GetOrdinal("outlineMax");

            List<Tuple<string, int>> ordinalList = new List<Tuple<string, int>>();
            while (reader.Read())
            {
                var cid = reader.GetGuid(orident);
                var modSyncState = reader.GetInt32(oriModSyncState);
                var serverChangeDate = DateHelper.ToInstantFromUtc(reader.GetDateTime(oriserverChangeDate));

                ImageCaptureValidation_rowdata row = new ImageCaptureValidation_rowdata(cid, modSyncState, serverChangeDate);

                // attributeTypeFk is read without an IsDBNull check, while each of the six limits
                // below is checked first because GetInt32 cannot return a null.
                row.attributeTypeFk = reader.GetGuid(oriattributeTypeFk);
                if (reader.IsDBNull(oriimageMin))
                    row.imageMin = null;
                else
                    row.imageMin = reader.GetInt32(oriimageMin);
                if (reader.IsDBNull(oriimageMax))
                    row.imageMax = null;
                else
                    row.imageMax = reader.GetInt32(oriimageMax);
                if (reader.IsDBNull(orirulerMin))
                    row.rulerMin = null;
                else
                    row.rulerMin = reader.GetInt32(orirulerMin);
                if (reader.IsDBNull(orirulerMax))
                    row.rulerMax = null;
                else
                    row.rulerMax = reader.GetInt32(orirulerMax);

                // outlineMin and outlineMax follow the same pattern as the image and ruler limits,
                // so an absent value stays null rather than 0.
                if (reader.IsDBNull(oroutlineMin))
                    row.outlineMin = null;
                else
                    row.outlineMin = reader.GetInt32(oroutlineMin);

                if (reader.IsDBNull(oroutlineMax))
                    row.outlineMax = null;
                else
                    row.outlineMax = reader.GetInt32(oroutlineMax);

                list.Add(row);
            }
            return list;
        }

        protected override string tableName
        {
            get { return "[ImageCaptureValidation]"; }
        }

        protected override string tableNameAlias
        {
            get { return "[icv]"; }
        }

        protected override string standardColumns
        {
            get
            {
                // Lists the same ten columns that ReadRows resolves, qualified with the [icv]
                // alias returned by tableNameAlias.
                return " [icv].[id], [icv].[attributeTypeFk], [icv].[imageMin], [icv].[imageMax], [icv].[rulerMin], [icv].[rulerMax], [icv].[modSyncState], [icv].[serverChangeDate], [icv].[outlineMin], [icv].[outlineMax] ";
            }
        }

        protected override bool isSoftDelete
        {
            // false, matching the absence of an isDeleted column in standardColumns.
            get { return false; }
        }
    }
}
