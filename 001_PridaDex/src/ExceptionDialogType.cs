namespace PridaDex
{
    /// <summary>
    /// The exception dialog shown to the user.
    /// </summary>
    public enum ExceptionDialogType
    {
        edtNone,
        edtMessageBox,
        edtMSClassic,
        edtNorteRen,
    }
}
