namespace Silhouette.Reports.Framework.Layout.Elements
{
    /// <summary>
    /// Horizontal alignment of an element in a container.
    /// </summary>
    public enum HorizontalAlignment
    {
        /// <summary>
        /// Element is aligned to the left edge of the container.
        /// </summary>
        Left,

        /// <summary>
        /// Element is aligned to the centre vertical axis of the container.
        /// </summary>
        Center,

        /// <summary>
        /// Element is aligned to the right edge of the container.
        /// </summary>
        Right
    }
}
