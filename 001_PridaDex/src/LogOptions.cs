namespace PridaDex
{
    /// <summary>
    /// Options of the error log file.
    /// </summary>
    [System.Flags]
    public enum LogOptions
    {
        loNone = 0x0,
        loShowDialog = 0x1,
        loSaveModulesAndProcessesSections = 0x2,
        loAppendReproduceText = 0x4,
        loDeleteLogAtVersionChange = 0x8,
        loAddComputerNameInFileName = 0x10,
        loNoDuplicateErrors = 0x20,
    }
}
