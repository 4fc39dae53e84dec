namespace Silhouette.Shared.Settings
{
    /// <summary>
    /// The possible values of a wound lable format.
    /// </summary>
    public enum WoundLabelFormat
    {
        /// <summary>
        /// Represents the wound labelling format set to alphabetical. e.g. Wound A, Wound B, Wound C
        /// </summary>
        Alphabetical,

        /// <summary>
        /// Represents the wound labelling format set to numeric. e.g. Wound 1, Wound 2, Wound 3
        /// </summary>
        Numeric
    }
}
