using Silhouette.DataAccess.Domain;
using System;

namespace Silhouette.Api.Patient.Dtos
{
    /// <summary>
    /// Patient identifier dto.
    /// This dto is used to represent an identifier of the patient (ie: last name, date of birth, external ID, etc), excluding the patient profile photo.
    /// The type will represent the type of identifier (different types are defined in DataAccessConstants or directly on UI side since the type is only an ID and not a resource key).
    /// The value will represent the actual identifier value, and is stored as a string in the database.
    /// </summary>
    /// <exclude />
    public class PatientIdentifierDto
    {
        /// <summary>
        /// Type of the patient identifier (last name, date of birth, etc). Predefined types are specified in <see cref="DataAccessConstants"/>.
        /// </summary>
        public Guid Type { get; set; }

        /// <summary>
        /// Value of the patient identifier.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The patient if <see cref="PatientIdentifier.PatientId"/> of the Patient to which this patient identifier is linked (this different to the <see cref="PatientIdentifier.Type"/> which
        /// represents the type of identifier that this is).
        /// </summary>
        public Guid? PatientId { get; set; }
    }
}
