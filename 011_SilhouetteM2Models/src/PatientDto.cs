/*
 * Holds a patient's identity and display data as a value object, so equality and hashing depend on
 * all six property values and not on the instance. The == operator handles the reference and null
 * cases, then passes the rest to the typed Equals. That method compares the strings ordinally and
 * the Guid by value, and GetHashCode combines the same six fields.
 */
using System;

namespace Silhouette.M2.Models
{
    public class PatientDto
    {
        /// <summary>
        /// Only the date-of-birth label gets a default; PatientIdLabel and the other strings start
        /// as null.
        /// </summary>
        public PatientDto()
        {
            DateOfBirthLabel = "DOB";
        }

        public string DateOfBirth
        {
            get;
            set;
        }

        public string DateOfBirthLabel
        {
            get;
            set;
        }

        public Guid Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string PatientId
        {
            get;
            set;
        }

        public string PatientIdLabel
        {
            get;
            set;
        }

        /// <summary>
        /// Two nulls or the same instance give true, and a null left side gives false without
        /// Equals ever being called on it.
        /// </summary>
        public static bool operator == (PatientDto a, PatientDto b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (ReferenceEquals(a, null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator != (PatientDto a, PatientDto b)
        {
            return (!(a == b));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PatientDto);
        }

        protected bool Equals(PatientDto other)
        {
            // For a non-null other, this goes through operator ==, which calls other.Equals(null)
            // and so comes back here once with null. There ReferenceEquals(null, null) returns
            // true and ends the chain.
            if (other == null)
                return false;
            return string.Equals(DateOfBirth, other.DateOfBirth)
                 && string.Equals(DateOfBirthLabel, other.DateOfBirthLabel)
                 && Id.Equals(other.Id)
                 && string.Equals(Name, other.Name)
                 && string.Equals(PatientId, other.PatientId)
                 && string.Equals(PatientIdLabel, other.PatientIdLabel);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null string adds 0. Each later step multiplies the running value by 397 and
                // XORs in the next field, wrapping on overflow inside unchecked.
                var hashCode = DateOfBirth != null ? DateOfBirth.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (DateOfBirthLabel != null ? DateOfBirthLabel.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Id.GetHashCode();
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PatientId != null ? PatientId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PatientIdLabel != null ? PatientIdLabel.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
