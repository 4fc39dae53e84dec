namespace Silhouette.DataAccess.Measurements
{
    /// <summary>
    /// Contains whatever is needed to describe area-reduction when we have no
    /// numeric value to go with it (new N/A state).
    ///
    /// The enum states various reasons for missing area-reduction value.
    /// </summary>
    public enum AreaReductionType
    {
        /// <summary>
        /// Each value explains a missing or special area-reduction number, so every value except
        /// Reduction means no regular reduction percentage is shown.
        /// </summary>
        BeforeBaseline,       // No data because before baseline.

        NoBaselineData,       // No baseline area was computed in any way.
        Baseline,             // This is the baseline value.
        Reduction,            // This is a regular reduction value.
        /// <summary>
        /// Differs from NoBaselineData: here the current assessment has no area, not the baseline.
        /// </summary>
        AssessmentHasNoArea,  // This assessment has all null area measurements.
        Traced = Baseline     // The clinical export's name for the baseline value.
    }
}
