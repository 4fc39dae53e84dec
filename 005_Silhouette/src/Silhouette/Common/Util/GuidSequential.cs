namespace Silhouette.Common.Util
{
    using System;

    /// <summary>
    /// New ids for records. With <see cref="EnableSequentialGuids"/> set, ids made one after another sort in the order
    /// they were made under SQL Server's uniqueidentifier ordering (the last six bytes carry the time), which keeps
    /// inserts into clustered indexes in order; otherwise they are plain random ids.
    /// </summary>
    public static class GuidSequential
    {
        private static readonly object Sync = new object();
        private static long lastTicks;

        /// <summary>Whether <see cref="NewGuid"/> makes sequential ids. Off unless set (from the organisation settings).</summary>
        public static bool EnableSequentialGuids { get; set; }

        public static Guid NewGuid()
        {
            if (!EnableSequentialGuids)
            {
                return Guid.NewGuid();
            }

            long ticks;
            lock (Sync)
            {
                // Ids made within the same tick still get increasing times.
                ticks = Math.Max(DateTime.UtcNow.Ticks, lastTicks + 1);
                lastTicks = ticks;
            }

            byte[] bytes = Guid.NewGuid().ToByteArray();
            byte[] time = BitConverter.GetBytes(ticks);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(time);
            }

            // SQL Server compares bytes 10 to 15 first, most significant first.
            Array.Copy(time, 2, bytes, 10, 6);
            return new Guid(bytes);
        }
    }
}
