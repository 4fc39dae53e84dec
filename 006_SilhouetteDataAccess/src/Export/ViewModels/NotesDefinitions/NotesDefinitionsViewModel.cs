/*
 * Root model of the notes-definitions export. It keeps the Madcap flag given at construction and a
 * Types list of NoteSets, which starts empty and is filled by the builder.
 */
using System.Collections.Generic;

namespace Silhouette.DataAccess.Export.ViewModels.NotesDefinitions
{
    public class NotesDefinitionsViewModel
    {
        private readonly bool madcap;
        private readonly IList<NoteSets> types = new List<NoteSets>();

        public NotesDefinitionsViewModel(bool madcap)
        {
            this.madcap = madcap;
        }

        public IList<NoteSets> Types
        {
            get { return types; }
        }

        public bool Madcap
        {
            get { return madcap; }
        }
    }
}
