/*
 * Declares the settings enums for CSV decimal places, date order and time format. The CSV aliases
 * share values with their originals, so they compare equal. The date values' comments show the
 * order of year, month and day for each choice.
 */
namespace Silhouette.Common.Settings
{
    public enum CSVExportDecimalPlaces
    {
        OneDecimalPlace,
        RespectMeasurementUnits,
        FullResolution,

        // Other names the callers use for these settings.
        OneDp = OneDecimalPlace,
        DisplayResolution = RespectMeasurementUnits,
    }

    public enum DateFormat
    {
        YearMonthDay, // E.g. 2008/06/21
        MonthDayYear, // E.g. 06/21/2008
        DayMonthYear, // E.g. 21/06/2008
    }

    public enum TimeFormat
    {
        HoursMinutes_12hour,
        HoursMinutes_24hour,
        HoursMinutesSeconds_12hour,
        HoursMinutesSeconds_24hour
    }
}
