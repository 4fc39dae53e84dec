/*
 * A named group of note items. The name is fixed at construction, and items are appended through
 * the mutable Items list, as the notes builder does.
 */
using System.Collections.Generic;

namespace Silhouette.DataAccess.Export.ViewModels.NotesDefinitions
{
    public class NoteSet
    {
        private readonly IList<NoteItem> items = new List<NoteItem>();
        private readonly string name;

        public NoteSet(string name)
        {
            this.name = name;
        }

        public IList<NoteItem> Items
        {
            get { return items; }
        }

        public string Name
        {
            get { return name; }
        }
    }
}
