/*
 * Moves a database from schema 180 to 190. Every dbo table with a serverChangeDate column gets a
 * getutcdate() default, and Series.date changes from a local datetime to a datetimeoffset plus a
 * timeZoneId. For an existing database, the local values are converted per unit using the unit
 * time zone mappings loaded from the data root and the Tzdb zone provider.
 * MissingUpgradePrecondition reports UnitTimezoneMapping when that mapping file is missing; a new
 * database needs neither the file nor the conversion.
 */
using System;
using System.Collections.Generic;
using log4net;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Implementation.SchemaUpgrade.TimezoneConversion;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    internal class V180_V190_Upgrades
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(V180_V190_Upgrades));
        private readonly DatabaseUpgradeItem ctx;

        public V180_V190_Upgrades(DatabaseUpgradeItem ctx)
        {
            this.ctx = ctx;
        }

        public void Run()
        {
            ChangeServerChangeDateDefaultConstraintToUtc();
            AddAssessmentTimezoneColumns();
        }

        /// <summary>
        /// Lists every dbo table from information_schema. For each table with serverChangeDate, it
        /// replaces the existing default with one named DF__&lt;table&gt;__serverChangeDate.
        /// </summary>
        private void ChangeServerChangeDateDefaultConstraintToUtc()
        {
            var tableNames = ctx.ExecuteQuery("SELECT TABLE_NAME FROM information_schema.TABLES where TABLE_SCHEMA = 'dbo'");

            foreach (var tableNameArray in tableNames)
            {
                var tableName = (string)tableNameArray[0];

                if (ctx.ColumnExists(tableName, "serverChangeDate"))
                {
                    ctx.DropDefault(tableName, "serverChangeDate");
                    // Doubles any ] so the name stays valid inside [ ] quoting, so a]b becomes
                    // a]]b.
                    var quotedName = tableName.Replace("]", "]]");
                    ctx.ExecuteNonQuery($"alter table [dbo].[{quotedName}] add constraint [DF__{quotedName}__serverChangeDate] default (getutcdate()) for [serverChangeDate]");
                }
            }
        }

        /// <summary>
        /// Renames the old column to datelocal, adds nullable date and timeZoneId columns, fills
        /// them, then makes them NOT NULL and drops datelocal. On a new database no conversion
        /// runs, so the NOT NULL step needs Series to hold no rows.
        /// </summary>
        private void AddAssessmentTimezoneColumns()
        {
            // We want to keep the original series.date column for historical reasons
            ctx.RenameColumn("series", "date", "datelocal");

            ctx.ExecuteNonQuery("alter table Series add [date] datetimeoffset null");
            ctx.ExecuteNonQuery("alter table Series add timeZoneId nvarchar(64) null");

            if (!ctx.IsCreatingNewDatabase)
            {
                var mappings = LoadUnitTimezoneMappings();
                var assessmentTimeZone = new AssessmentTimeZoneConverter(NodaTime.DateTimeZoneProviders.Tzdb, mappings);
                ConvertExistingAssessmentDateData(assessmentTimeZone);
            }

            // Require these columns to be not null after they have been set based on existing values.
            ctx.ExecuteNonQuery("alter table Series alter column [date] datetimeoffset not null");
            ctx.ExecuteNonQuery("alter table Series alter column timeZoneId nvarchar(64) not null");

            // Drop the localised date column which is no longer relevant.
            ctx.DropColumn("Series", "datelocal");
        }

        private IReadOnlyList<UnitTimeZoneMapping> LoadUnitTimezoneMappings()
        {
            var service = new UnitTimeZoneMappingService(ctx.DataRootDirectory);
            return service.LoadMappings();
        }

        /// <summary>
        /// Reads each series with its patient's unit and converts datelocal using the unit id and
        /// that unit's isDeleted flag. It then writes the offset date and the zone id back, one
        /// UPDATE per series. A series whose patient or unit finds no match in the inner joins is
        /// not updated.
        /// </summary>
        private void ConvertExistingAssessmentDateData(AssessmentTimeZoneConverter assessmentTimeZone)
        {
            // The unit isDeleted flag is the most reliable way to determine if it's a test unit.
            var rows = ctx.ExecuteQuery("select s.id, s.datelocal, u.id, u.isdeleted from series s inner join patient p on p.id = s.patientFk inner join unit u on u.id = p.unitFk");

            foreach (var row in rows)
            {
                var id = (Guid)row[0];
                var localDate = (DateTime)row[1];
                var unitId = (Guid)row[2];
                var isTestUnitId = (bool)row[3];

                // The result's Zone.Id goes into timeZoneId and its ToDateTimeOffset() value into
                // date.
                var assessmentDate = assessmentTimeZone.Convert(localDate, unitId, isTestUnitId);
                var parameters = new Dictionary<string, object>
                                 {
                                     { "@assessmentId", id },
                                     { "@zone", assessmentDate.Zone.Id },
                                     { "@date", assessmentDate.ToDateTimeOffset() },
                                 };

                ctx.ExecuteNonQuery("update series set date = @date, timezoneid = @zone where id = @assessmentId", parameters);
            }
        }

        /// <summary>
        /// A new database needs no mapping. Otherwise only the file's existence is checked, not its
        /// contents.
        /// </summary>
        public MissingUpgradePrecondition MissingUpgradePrecondition()
        {
            if (ctx.IsCreatingNewDatabase)
                return Framework.MissingUpgradePrecondition.None;

            var service = new UnitTimeZoneMappingService(ctx.DataRootDirectory);

            if (!service.MappingFileExists())
                return Framework.MissingUpgradePrecondition.UnitTimezoneMapping;

            return Framework.MissingUpgradePrecondition.None;
        }
    }
}
