namespace Silhouette.Shared.Util
{
    /// <summary>
    /// Small functions handed to LINQ and converters where a delegate is wanted.
    /// </summary>
    public static class Defines
    {
        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        public static T Identity<T>(T value)
        {
            return value;
        }

        /// <summary>
        /// True when the value is not null.
        /// </summary>
        public static bool NotNull<T>(T value) where T : class
        {
            return value != null;
        }
    }
}
