namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// The kind of activity recorded in the view log.
    /// </summary>
    public enum ViewLogActivityType
    {
        /// <summary>
        /// Stored as a number in the view log, so existing values must not change.
        /// </summary>
        ViewPatient = 0,
        ExportPatient = 1,
        Patient = ViewPatient,
    }
}
