using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Email.Template.Models
{
    /// <summary>
    /// Base assessment data model that helper functions and properties. This class is never serialised.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Finds a <see cref="NoteGroup"/> by name.
        /// </summary>
        /// <param name="noteGroups">An <see cref="IEnumerable{T}"/> of <see cref="NoteGroup"/>s.</param>
        /// <param name="noteGroupName">The name of the <see cref="NoteGroup"/> to find.</param>
        /// <returns>
        /// The <see cref="NoteGroup"/> with the given <paramref name="noteGroupName"/>, or <c>null</c> if it isn't found.
        /// </returns>
        public static NoteGroup FindNoteGroup(IEnumerable<NoteGroup> noteGroups, string noteGroupName)
        {
            // A blank name always yields null instead of matching a group whose name is blank.
            if (string.IsNullOrWhiteSpace(noteGroupName))
            {
                return null;
            }

            // Matches ignore case and return the first match, so a duplicate group name is
            // shadowed by the earlier one.
            return noteGroups
                ?.FirstOrDefault(
                    noteGroup => string.Equals(noteGroup?.Name, noteGroupName, System.StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Finds the <see cref="Note"/> that has the given <paramref name="noteVariableName"/> that is in a
        /// <see cref="NoteGroup"/> contained in the given <paramref name="noteGroups"/>.
        /// </summary>
        /// <param name="noteGroups">An <see cref="IEnumerable{T}"/> of <see cref="NoteGroup"/>s.</param>
        /// <param name="noteVariableName">The <see cref="Note"/> variable name to find.</param>
        /// <returns>
        /// A <see cref="Note"/> with the given <paramref name="noteVariableName"/>, or <c>null</c> if it isn't found in
        /// the given <paramref name="noteGroups" />.
        /// </returns>
        public static Note FindNote(IEnumerable<NoteGroup> noteGroups, string noteVariableName)
        {
            if (string.IsNullOrWhiteSpace(noteVariableName))
            {
                return null;
            }

            // A null group gives null from the selector, which SelectMany can't enumerate; only
            // null notes inside a group are tolerated.
            return noteGroups
                ?.SelectMany(noteGroup => noteGroup?.Notes)
                .FirstOrDefault(note => string.Equals(note?.VariableName, noteVariableName, System.StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
