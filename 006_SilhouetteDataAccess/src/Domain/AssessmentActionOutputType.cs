namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Where an assessment action sends its output.
    /// </summary>
    public enum AssessmentActionOutputType
    {
        Integration = 1,
        Email = 2
    }
}
