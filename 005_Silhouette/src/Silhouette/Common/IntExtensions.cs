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
    }
}
