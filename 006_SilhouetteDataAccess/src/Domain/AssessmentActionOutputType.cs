namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Where an assessment action sends its output.
    /// </summary>
    public enum AssessmentActionOutputType
    {
        /// <summary>The action produces no output.</summary>
        None = 0,
        Integration = 1,
        Email = 2,
        /// <summary>The action produces a report.</summary>
        Report = 3
    }
}
