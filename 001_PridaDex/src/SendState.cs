namespace PridaDex
{
    /// <summary>
    /// Steps of a bug-tracker post, shown in the send dialog.
    /// </summary>
    public enum SendState
    {
        Resolving,
        Login,
        Connecting,
        Connected,
        Sending,
        Sent,
        SelectProject,
        Searching,
        Modifying,
        Disconnecting,
        Disconnected,
    }
}
