namespace Silhouette.Common.Util
{
    /// <summary>
    /// Represents types of database interactions for the sync tables.
    /// </summary>
    public enum PartType
    {
        /// <summary>
        /// PatientNote shares 0 with Patient and AssessmentNote shares 3 with Notes, so each pair
        /// is one value at runtime.
        /// </summary>
        Patient,
        Assessment,
        Wound,
        Notes,
        System,
        Order,

        /// <summary>Values from the patient's notes: the "patient" source.</summary>
        PatientNote = Patient,

        /// <summary>Values from the assessment's notes: the "notes" source.</summary>
        AssessmentNote = Notes,
    }
}
