namespace PridaDex
{
    /// <summary>
    /// Options of the error log file; the detailed dialog tests 0x2 (reproduce text) and 0x10
    /// (modules and processes).
    /// </summary>
    [System.Flags]
    public enum LogOptions
    {
        loNone = 0x0,
        loAppendReproduceText = 0x2,
        loDeleteLogAtVersionChange = 0x4,
        loAddComputerNameInFileName = 0x8,
        loSaveModulesAndProcessesSections = 0x10,
        loNoDuplicateErrors = 0x20,
        // The name the message-box dialog reads for asking how to reproduce the error.
        loShowDialog = loAppendReproduceText,
    }
}
