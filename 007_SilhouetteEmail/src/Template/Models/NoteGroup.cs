using System.Collections.Generic;

namespace Silhouette.Email.Template.Models
{
    /// <summary>
    /// A note group model for emails.
    /// </summary>
    public class NoteGroup
    {
        /// <inheritdoc />
        public NoteGroup()
        {
            // Starts empty so GetNote on a new group returns null rather than throwing.
            this.Notes = new Note[0];
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        public IEnumerable<Note> Notes { get; set; }

        /// <summary>
        /// Gets the note with the given variable name.
        /// </summary>
        /// <param name="noteVariableName">The variable name of the note to retrieve.</param>
        /// <returns>The note with the given variable name.</returns>
        public Note GetNote(string noteVariableName)
        {
            // Wraps this group so the search rules are the same as the assessment-level lookup.
            return Helper.FindNote(new[] { this }, noteVariableName);
        }
    }
}
