namespace Silhouette.Reports.Framework.Layout.Elements
{
    /// <summary>
    /// Vertical alignment of an element in a container.
    /// </summary>
    public enum VerticalAlignment
    {
        /// <summary>
        /// Element is aligned to the top of the container.
        /// </summary>
        Top,

        /// <summary>
        /// Element is aligned to the middle of the yaxis of the container.
        /// </summary>
        Middle,

        /// <summary>
        /// Element is aligned to the bottom of the container.
        /// </summary>
        Bottom
    }
}
