namespace PridaDex
{
    /// <summary>
    /// Steps of sending a message by SMTP.
    /// </summary>
    public enum SmtpStatus
    {
        Init,
        MxRecordResolving,
        Connecting,
        Connected,
        StartTls,
        Authentication,
        Sending,
        Completed,
    }
}
