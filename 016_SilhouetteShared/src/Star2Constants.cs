/*
 * Integer bounds exposed as compile-time constants. Const values are copied into the assemblies
 * that reference them, so changing them means rebuilding those callers.
 */
namespace Silhouette.Shared
{
    public static class Star2Constants
    {
        public const int MinStar2SleepTime = 60;
        public const int MaxStar2IdleSleepTime = 1200;
        public const int MaxStar2SleepOffTime = 3600;

        public const int MinStar2IdleTimeoutWithImagesCount = 1;
        public const int MaxStar2IdleTimeoutWithImagesCount = 10;
    }
}
