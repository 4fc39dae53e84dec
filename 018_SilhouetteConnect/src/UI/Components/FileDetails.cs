namespace Silhouette.Connect.UI.Components
{
    /// <summary>
    /// Holds the title and file name for one generated report.
    /// </summary>
    public class FileDetails
    {
        /// <summary>
        /// Title to write into reports
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Filename to save the generated report as
        /// </summary>
        public string Filename { get; set; }
    }
}
