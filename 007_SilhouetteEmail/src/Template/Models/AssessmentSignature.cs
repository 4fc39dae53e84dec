using System;

namespace Silhouette.Email.Template.Models
{
    /// <summary>
    /// An assessment signature model for assessment emails.
    /// </summary>
    public class AssessmentSignature
    {
        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the date at UTC.
        /// </summary>
        public DateTime DateUtc { get; set; }

        /// <summary>
        /// Gets or sets the display date.
        /// </summary>
        public string DateDisplay { get; set; }
    }
}
