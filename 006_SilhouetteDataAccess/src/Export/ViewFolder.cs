/*
 * Implements Spark's view folder by passing every lookup to an in-memory folder. At construction
 * that folder is filled with both export templates, each stored under its template name with bytes
 * read from the embedded resources.
 */
using System.Collections.Generic;
using Spark.FileSystem;

namespace Silhouette.DataAccess.Export
{
    class ViewFolder : IViewFolder
    {
        private readonly InMemoryViewFolder inMemoryView;

        public ViewFolder()
        {
            this.inMemoryView = new InMemoryViewFolder();
            this.AddTempate(ExportType.AnatomicalSites);
            this.AddTempate(ExportType.NotesDefinitions);
        }

        public IViewFile GetViewSource(string path)
        {
            return inMemoryView.GetViewSource(path);
        }

        public IList<string> ListViews(string path)
        {
            return inMemoryView.ListViews(path);
        }

        public bool HasView(string path)
        {
            return inMemoryView.HasView(path);
        }

        private void AddTempate(ExportType exportType)
        {
            // The ExportType converts implicitly to its template name, which serves as the view
            // path.
            inMemoryView.Add(exportType, EmbeddedTemplates.GetTemplateContents(exportType));
        }
    }
}
