namespace Silhouette.Scanner.uEye.IDS
{
    public enum PixelClockCommand : uint
    {
        /// <summary>
        /// Values must equal the driver's pixel clock command codes.
        /// </summary>
        GetNumber = 1,
        GetList = 2,
        GetRange = 3,
        GetDefault = 4,
        Get = 5,
        Set = 6
    }
}
