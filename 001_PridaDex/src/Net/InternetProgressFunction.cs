namespace PridaDex.Net
{
    /// <summary>
    /// Progress callback of the HTTP and FTP uploads in WebTools.
    /// </summary>
    public delegate void InternetProgressFunction(ConnectionType connectionType, long totalSize, long bytesSent);
}
