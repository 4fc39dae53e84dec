// Stand-in for the TimeZoneNames package (not served): the names of one time zone.
namespace TimeZoneNames
{
    public class TimeZoneValues
    {
        public string Generic { get; set; }

        public string Standard { get; set; }

        public string Daylight { get; set; }
    }
}
