namespace PridaDex
{
    /// <summary>
    /// Dialog chosen by an exception filter; fdtUnchanged keeps the global dialog type.
    /// </summary>
    public enum FilterDialogType
    {
        fdtUnchanged,
        fdtNone,
        fdtMessageBox,
        fdtMSClassic,
        fdtNorteRen,
    }
}
