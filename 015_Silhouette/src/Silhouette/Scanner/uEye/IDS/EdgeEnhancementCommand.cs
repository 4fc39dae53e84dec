namespace Silhouette.Scanner.uEye.IDS
{
    /// <summary>
    /// uint to match the driver's parameter. The values must equal the driver's command codes.
    /// </summary>
    public enum EdgeEnhancementCommand : uint
    {
        GetRange = 1,
        GetDefault = 2,
        Get = 3,
        Set = 4
    }
}
