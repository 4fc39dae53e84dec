namespace PridaDex
{
    /// <summary>
    /// Actions that NorteRen components are told about (ExceptionActionNotify) and asked to retry (ExceptionErrorNotify).
    /// </summary>
    public enum EurekaActionType
    {
        atShowingExceptionInfo,
        atShowedExceptionInfo,
        atSavingLogFile,
        atSavedLogFile,
        atSendingEmail,
        atSentEmail,
        atSendingWebMessage,
        atSentWebMessage,
        atTerminating,
        // The host's names for the same actions: saving the log to the shared output folder and sending by e-mail.
        SendEmail = atSendingEmail,
        BeforeSaveExceptionToSharedFolder = atSavingLogFile,
        AfterSaveExceptionToSharedFolder = atSavedLogFile,
    }
}
