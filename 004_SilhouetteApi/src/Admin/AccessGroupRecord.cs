/*
 * Holds the common and unit-access column sets of one access-group CSV record.
 */
namespace Silhouette.Api.Admin
{
    public class AccessGroupRecord
    {
        public CommonColumnsCsv CommonColumnsCsv { get; set; }

        public UnitsAccessColumnsCsv UnitsAccessColumnsCsv { get; set; }
    }
}
