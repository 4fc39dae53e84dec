namespace PridaDex
{
    /// <summary>
    /// How the report is sent over the web.
    /// </summary>
    public enum WebSendMode
    {
        wsmNoSend,
        wsmHTTP,
        wsmHTTPS,
        wsmFTP,
        wsmBugZilla,
        wsmFogBugz,
        wsmMantis,
    }
}
