namespace Silhouette.Common.Util
{
    using System;

    /// <summary>
    /// The current time, read through delegates so that it can be replaced where a fixed time is needed.
    /// </summary>
    public static class SystemTime
    {
        /// <summary>The current local time.</summary>
        public static Func<DateTime> Now = () => DateTime.Now;

        /// <summary>The current UTC time.</summary>
        public static Func<DateTime> UtcNow = () => DateTime.UtcNow;
    }
}
