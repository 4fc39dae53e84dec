namespace Silhouette.Common.Util
{
    using System.Globalization;

    /// <summary>
    /// Display forms of note values.
    /// </summary>
    public static class NotesUtil
    {
        /// <summary>
        /// A numeric note as display text: no trailing zeros after the decimal separator (12.50 gives "12.5", 3.0 gives "3"),
        /// in the current culture.
        /// </summary>
        public static string NotesDecimalString(decimal value)
        {
            return value.ToString("0.############################", CultureInfo.CurrentCulture);
        }
    }
}
