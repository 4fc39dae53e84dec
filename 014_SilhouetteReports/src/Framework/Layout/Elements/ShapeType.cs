namespace Silhouette.Reports.Framework.Layout.Elements
{
    /// <summary>
    /// Type of shape for the shape symbol element.
    /// </summary>
    public enum ShapeType
    {
        /// <summary>
        /// A circle.
        /// </summary>
        Circle,

        /// <summary>
        /// A square.
        /// </summary>
        Square
    }
}
