namespace Silhouette.Processing.SurfaceModelling
{
    /// <summary>
    /// A Wound boundary may be manually adjusted by the user, while Tissue boundaries are derived from the Wound boundary
    /// according to some rules.
    /// </summary>
    public enum BoundaryType
    {
        /// <summary>
        /// The Wound boundary
        /// </summary>
        Wound = 0,
        /// <summary>
        /// All tissue (stuff that's not part of the Wound) derived from the Wound boundary
        /// </summary>
        Tissue = 1
    }
}
