/*
 * Two kinds of order update. They start at 1, so zero matches neither.
 */
namespace Silhouette.Api.AssessmentType;

public enum AssessmentTypeUpdateOrderType
{
    PatientNotes = 1,
    Assessment = 2,
}
