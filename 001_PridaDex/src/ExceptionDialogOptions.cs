namespace PridaDex
{
    /// <summary>
    /// Options of the exception dialogs; the detailed dialog tests 0x8 (details button) and 0x10
    /// (detailed mode).
    /// </summary>
    [System.Flags]
    public enum ExceptionDialogOptions
    {
        edoShowSendErrorReportOption = 0x1,
        edoSendErrorReportChecked = 0x2,
        edoShowAttachScreenshotOption = 0x4,
        edoShowDetailsButton = 0x8,
        edoShowInDetailedMode = 0x10,
        edoAttachScreenshotChecked = 0x20,
        edoShowCopyToClipOption = 0x40,
        edoShowInTopMostMode = 0x80,
        edoShowCustomHelpButton = 0x100,
        // The names the dialogs read for the same options.
        edoShowSendOption = edoShowSendErrorReportOption,
        edoSendCrashReportChecked = edoSendErrorReportChecked,
        edoSendScreenshotChecked = edoAttachScreenshotChecked,
        edoShowCopyOption = edoShowCopyToClipOption,
    }
}
