/*
 * Defines a closed set of template identifiers. The private constructor allows only the static
 * instances, and each one converts implicitly to its template file name for resource and view
 * lookup.
 */
namespace Silhouette.DataAccess.Export
{
    public sealed class ExportType
    {
        private readonly string templateName;

        private ExportType(string templateName)
        {
            this.templateName = templateName;
        }

        public static implicit operator string(ExportType type) => type.ToString();

        public override string ToString() => templateName;

        public static readonly ExportType AnatomicalSites = new ExportType("AnatomicalSites.spark");
        public static readonly ExportType NotesDefinitions = new ExportType("NotesDefinitions.spark");  

    }
}
