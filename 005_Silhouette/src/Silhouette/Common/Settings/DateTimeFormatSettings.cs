namespace Silhouette.Common.Settings
{
    /// <summary>
    /// How the organisation writes dates and times.
    /// </summary>
    public class DateTimeFormatSettings
    {
        public DateFormat DateFormat { get; set; }

        public TimeFormat TimeFormat { get; set; }
    }
}
