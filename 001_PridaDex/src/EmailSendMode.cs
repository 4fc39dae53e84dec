namespace PridaDex
{
    /// <summary>
    /// How the report is sent by e-mail.
    /// </summary>
    public enum EmailSendMode
    {
        esmNoSend,
        esmEmailClient,
        esmSMTPClient,
        esmSMTPSSLClient,
        esmSMTPServer,
    }
}
