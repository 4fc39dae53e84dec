namespace Silhouette.Common
{
    public static class IntExtensions
    {
        /// <summary> Limits the value to the range min..max. </summary>
        public static int Clamp(this int value, int min, int max)
        {
            if (value < min)
                return min;
            return value > max ? max : value;
        }

        /// <summary> Limits the value to the range min..max. </summary>
        public static uint Clamp(this uint value, uint min, uint max)
        {
            if (value < min)
                return min;
            return value > max ? max : value;
        }
    }
}
