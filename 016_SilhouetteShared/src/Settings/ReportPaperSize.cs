namespace Silhouette.Shared.Settings
{
    /// <summary>
    /// The possible values that can represent a report paper size.
    /// </summary>
    public enum ReportPaperSize
    {
        /// <summary>
        /// 210mm X 297mm
        /// </summary>
        A4,

        /// <summary>
        /// 216mm X 279mm
        /// </summary>
        Letter
    }
}
