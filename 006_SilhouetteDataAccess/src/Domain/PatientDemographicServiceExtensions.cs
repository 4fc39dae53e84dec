/*
 * Shortcuts that fetch the label of the patient-id attribute, either from the active details
 * definition or from a given patient's definition.
 */
namespace Silhouette.DataAccess.Domain;

public static class PatientDemographicServiceExtensions
{
    public static string GetPatientIdLabel(
        this IPatientDemographicService patientDemographicService)
    {
        return patientDemographicService.GetAttributeLabel(PatientAttributeTypes.PatientId);
    }

    public static string GetPatientIdLabel(
        this IPatientDemographicService patientDemographicService,
        Patient patient)
    {
        return patientDemographicService.GetAttributeLabel(patient, PatientAttributeTypes.PatientId);
    }
}
