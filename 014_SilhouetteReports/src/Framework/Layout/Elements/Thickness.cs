namespace Silhouette.Reports.Framework.Layout.Elements
{
    /// <summary>
    ///     Spacing around an element.
    /// </summary>
    public struct Thickness
    {
        /// <summary>
        ///     Space we want to insert above the element.
        /// </summary>
        public int Top;

        /// <summary>
        ///     Space we want to insert below the element.
        /// </summary>
        public int Bottom;

        /// <summary>
        ///     Space we require to the left of the element.
        /// </summary>
        public int Left;

        /// <summary>
        ///     Space we require to the right of the element.
        /// </summary>
        public int Right;
    }
}
