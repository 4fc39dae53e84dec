namespace PridaDex
{
    /// <summary>
    /// Tab of the detailed dialog brought to the front.
    /// </summary>
    public enum ForegroundType
    {
        ftGeneral,
        ftCallStack,
        ftModules,
        ftProcesses,
        ftAsm,
        ftCPU,
    }
}
