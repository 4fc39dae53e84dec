namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Which progress note revisions to include.
    /// </summary>
    public enum ProgressNoteFilter
    {
        /// <summary>
        /// The default value 0 selects all revisions.
        /// </summary>
        AllRevisions = 0,
        CurrentOnly = 1,
        Revisions = AllRevisions,
        Latest = CurrentOnly,
    }
}
