/*
 * Accessible patients for a home user, plus a count of the patients that are not accessible.
 */
namespace Silhouette.Api.Patient.Dtos
{
    public class AssociatedPatientsToHomeUserDto
    {
        public PatientBasicDataDto[] AccessiblePatients
        {
            get;
            set;
        }

        public int NonAccessiblePatientsCount
        {
            get;
            set;
        }
    }
}
