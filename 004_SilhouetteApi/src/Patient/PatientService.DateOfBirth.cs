using NodaTime;

namespace Silhouette.Api.Patient
{
    /// <summary>
    /// The date-of-birth check the patient note validation runs.
    /// </summary>
    public partial class PatientService
    {
        /// <summary>
        /// No date passes. A date of birth may not lie in the future; the day after today in UTC
        /// is still allowed, as it is already today in time zones east of UTC.
        /// </summary>
        private void ValidateDateOfBirthRange(LocalDate? dateOfBirth)
        {
            if (!dateOfBirth.HasValue)
            {
                return;
            }

            var latest = clock.GetCurrentInstant().InUtc().Date.PlusDays(1);
            if (dateOfBirth.Value > latest)
            {
                throw new ValidationException("Date of birth cannot be in the future.");
            }
        }
    }
}
