using Galtetec.Geometry;

namespace Silhouette.Processing.SurfaceModelling
{
    /// <summary>
    /// Error Codes for boundary checking before we build surface model.
    /// </summary>
    public enum BoundaryError
    {
        /// <summary>
        /// No error
        /// </summary>
        None,
        /// <summary>
        /// The boundary self-intersects
        /// </summary>
        SelfIntersection,
        /// <summary>
        /// The boundary intersects one of its neighbours
        /// </summary>
        NeighbourIntersection,
        /// <summary>
        /// Too many nestings of child boundaries
        /// </summary>
        NestingLevelExceeded,
        /// <summary>
        /// A problem occuring in a descendent of this boundary
        /// </summary>
        ChildError,
        /// <summary>
        /// A child of the Top Level wound has a bounds outside of the top level wound's bounds
        /// </summary>
        TissueFragmentOutsideWound,
        /// <summary>
        /// One of the sub-Wounds of the top level wound has an area greater than the top level wound itself (ie it doesn't "fit" within the boundary of the wound)
        /// </summary>
        WoundAreaIncreased,
        /// <summary>
        /// The top level boundary is too deep
        /// </summary>
        ModelMeasurementError
    }
}
