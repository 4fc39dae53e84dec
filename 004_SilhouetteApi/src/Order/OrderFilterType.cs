/*
 * Scopes order lists to a patient, assessment or wound, numbered from 1, so a default value of 0
 * matches no member.
 */
namespace Silhouette.Api.Order
{
    public enum OrderFilterType
    {
        Patient = 1,
        Assessment = 2,
        Wound = 3
    }
}
