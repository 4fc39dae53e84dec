/*
 * Supplies the lists used to build unit time zone mappings: every time zone id known to the
 * NodaTime provider, with an English display name, and the non-deleted units read from SQL Server.
 * The two small item classes carry the results. The repository holds only the connection string
 * and the zone provider, and it opens a fresh connection for each unit query.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using NodaTime;
using TimeZoneNames;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.TimezoneConversion
{
    /// <summary>
    /// Unit id and name as read by GetUnits.
    /// </summary>
    public class UnitListItem
    {
        public Guid Id { get; }
        public string Name { get; }

        public UnitListItem(Guid id, string name)
        {
            Id = id;
            Name = name;
        }
    }

    /// <summary>
    /// Zone id paired with the display text built by GetTimeZones.
    /// </summary>
    public class TimeZoneListItem
    {
        public string Id { get; }
        public string Name { get; }

        public TimeZoneListItem(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }

    public class UnitTimeZoneRepository
    {
        private readonly string connectionString;
        private readonly IDateTimeZoneProvider dateTimeZoneProvider;

        public UnitTimeZoneRepository(string connectionString, IDateTimeZoneProvider dateTimeZoneProvider)
        {
            this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            this.dateTimeZoneProvider = dateTimeZoneProvider ?? throw new ArgumentNullException(nameof(dateTimeZoneProvider));
        }

        public IReadOnlyList<TimeZoneListItem> GetTimeZones()
        {
            // The list is presized to the provider's id count, since exactly one item is added per
            // id.
            var list = new List<TimeZoneListItem>(dateTimeZoneProvider.Ids.Count);
            foreach (var item in dateTimeZoneProvider.Ids)
            {
                TimeZoneValues values = TZNames.GetNamesForTimeZone(item, "en-US");
                // For example, id Europe/London becomes "Europe/London - " followed by its generic
                // en-US name from TZNames.
                list.Add(new TimeZoneListItem(item, $"{item} - {values.Generic}"));
            }
            return list;
        }

        public IReadOnlyList<UnitListItem> GetUnits()
        {
            var list = new List<UnitListItem>();

            // The connection exists only for this call and is disposed with the using, even if
            // reading throws.
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    // Deleted units are excluded and rows come sorted by name, and a NULL name
                    // would make GetString throw.
                    command.CommandText = "select id, name from unit where isdeleted = 0 order by name";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var id = reader.GetGuid(0);
                            var name = reader.GetString(1);
                            list.Add(new UnitListItem(id, name));
                        }
                    }
                }
            }

            return list;
        }
    }
}
