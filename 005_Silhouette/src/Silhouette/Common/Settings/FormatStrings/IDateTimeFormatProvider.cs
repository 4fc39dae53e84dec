/*
 * Maps date and time format choices to format strings, with an option to force seconds.
 */
namespace Silhouette.Common.Settings.FormatStrings
{
    internal interface IDateTimeFormatProvider
    {
        string DateFormat(DateFormat format);
        string TimeFormat(TimeFormat format, bool alwaysIncludeSeconds);
    }
}
