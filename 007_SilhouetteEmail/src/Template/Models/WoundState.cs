using System;
using System.Collections.Generic;
using NodaTime;

namespace Silhouette.Email.Template.Models
{
    /// <summary>
    /// The wound state data model for emails.
    /// </summary>
    public class WoundState
    {
        /// <inheritdoc />
        public WoundState()
        {
            // Starts with an empty array so templates can enumerate the notes of a state that has
            // none.
            this.Notes = new Note[0];
        }

        /// <summary>
        /// Gets or sets the Guid Id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the value of the wound state's lookup.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the text of the wound state's lookup.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        public ZonedDateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the DateTimeDisplay string.
        /// </summary>
        public string DateTimeDisplay { get; set; }

        /// <summary>
        /// Gets or sets the DateDisplay string.
        /// </summary>
        public string DateDisplay { get; set; }

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        public IEnumerable<Note> Notes { get; set; }

        /// <summary>
        /// Gets or sets the variable name of the wound state attribute type.
        /// </summary>
        public string Variable { get; set; }
    }
}
