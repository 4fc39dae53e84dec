/*
 * Holds a named list of NoteSet items; the name is fixed when the object is built and the list is
 * created empty on first read.
 */
using System.Collections.Generic;

namespace Silhouette.DataAccess.Export.ViewModels.NotesDefinitions
{
    public class NoteSets
    {
        private readonly string name;
        private IList<NoteSet> items;

        public NoteSets(string name)
        {
            this.name = name;
        }

        public IList<NoteSet> Sets
        {
            // Reading never yields null, even after Sets was assigned null, because a fresh empty
            // list is created and kept.
            get => items ?? (items = new List<NoteSet>());
            set => items = value;
        }

        public string Name => name;
    }
}
