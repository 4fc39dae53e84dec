/*
 * Supplies data for the about page: fixed version and build strings, plus settable sync, database,
 * style, support and UDI fields.
 */
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Connect.Templates
{
    public class AboutPageViewModel
    {
        public string Version => "4.20.28.0";
        public string DisplayVersion => "4.20 (build 28)";
        /// <summary>
        /// Keeps the text before the first space of the build timestamp, which drops the time part.
        /// </summary>
        public string BuildDate => "2025-04-30 09:57".Split(' ').First();
        public string SyncUrl { get; set; }
        public string DatabaseInstance { get; set; }
        public string DatabaseVersion { get; set; }
        public string CssUrl { get; set; }
        public bool SyncEnabled { get; set; }
        public string SupportText { get; set; }
        public string HelpManualsUrl { get; set; }
        public string UDIBarcodeImage { get; set; }
        public IReadOnlyList<string> UdiHri { get; set; }
        public bool ShowDatabaseVersion { get; set; }
    }
}
