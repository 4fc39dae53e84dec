namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Numbering starts at 1, so zero is not a defined version type.
    /// </summary>
    public enum AssessmentTypeVersionType
    {
        Previous = 1,
        Active = 2,
        Draft = 3,
        Published = Active,
        /// <summary>A version shown for preview only.</summary>
        Preview = 4
    }
}
