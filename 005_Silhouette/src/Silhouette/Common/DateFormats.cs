/*
 * Holds the 24-hour date and time pattern used to store notes.
 */
namespace Silhouette.Common
{
    public static class DateFormats
    {
        public const string NotesStorageDateFormat = "yyyy/MM/dd HH:mm:ss";
    }
}
