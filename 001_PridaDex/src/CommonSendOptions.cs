namespace PridaDex
{
    /// <summary>
    /// Options common to every way of sending.
    /// </summary>
    [System.Flags]
    public enum CommonSendOptions
    {
        sndShowSendDialog = 0x1,
        sndShowSuccessFailureMsg = 0x2,
        sndSendEntireLog = 0x4,
        sndSendXMLLogCopy = 0x8,
        sndSendScreenshot = 0x10,
        sndUseOnlyActiveWindow = 0x20,
        sndSendInSeparatedThread = 0x40,
        sndAddDateInFileName = 0x80,
        sndAddComputerNameInFileName = 0x100,
    }
}
