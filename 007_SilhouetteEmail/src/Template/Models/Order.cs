using System;
using System.Collections.Generic;

namespace Silhouette.Email.Template.Models
{
    /// <summary>
    /// The order data model for emails.
    /// </summary>
    public class Order
    {
        /// <inheritdoc />
        public Order()
        {
            // Starts with an empty array so note lookups on an order with no notes return null
            // instead of throwing.
            this.NoteGroups = new NoteGroup[0];
        }

        /// <summary>
        /// Gets or sets the Guid Id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the note groups.
        /// </summary>
        public IEnumerable<NoteGroup> NoteGroups { get; set; }

        /// <summary>
        /// Gets the note with the given variable name.
        /// </summary>
        /// <param name="noteVariableName">The variable name of the note to retrieve.</param>
        /// <returns>The note with the given variable name.</returns>
        public Note GetNote(string noteVariableName)
        {
            // Returns null when no group has a note with this variable name.
            return Helper.FindNote(this.NoteGroups, noteVariableName);
        }

        /// <summary>
        /// Gets the note group with the given name.
        /// </summary>
        /// <param name="noteGroupName">The variable name of the note group to retrieve.</param>
        /// <returns>The note group with the given name.</returns>
        public NoteGroup GetNoteGroup(string noteGroupName)
        {
            return Helper.FindNoteGroup(this.NoteGroups, noteGroupName);
        }
    }
}
