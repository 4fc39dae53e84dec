namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Kind of entity that an attribute set describes.
    /// </summary>
    public enum AttributeSetType
    {
        PatientNotes = 0,
        Patient = 1,
        Wound = 2,
        WoundState = 3,
        Order = 4,
        Encounter = 5,
        Message = 6,

        // The assessment type import's names for the sets of an assessment.
        Assessment = Patient,
        Secondary = Wound,
        StaticAssessment = WoundState
    }
}
