namespace PridaDex.Net
{
    /// <summary>
    /// Steps of an HTTP or FTP upload, reported through InternetProgressFunction.
    /// </summary>
    public enum ConnectionType
    {
        Connection,
        Connected,
        Sending,
    }
}
