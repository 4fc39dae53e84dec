using System;

namespace Silhouette.Email.Template.Models
{
    using DataAccessDomain = Silhouette.DataAccess.Domain;

    /// <summary>
    /// The assessment type model for the assessment emails.
    /// </summary>
    public class AssessmentType
    {
        /// <summary>
        /// Gets or sets the Guid Id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the DefinitionVersion.
        /// </summary>
        public int DefinitionVersion { get; set; }

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        public DataAccessDomain.AssessmentType.Type Type { get; set; }
    }
}
