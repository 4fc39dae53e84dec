namespace Silhouette.Utilities
{
    /// <summary>
    /// Values use default numbering, so None is 0 and also the default. Reordering the members
    /// would change their numbers.
    /// </summary>
    public enum RulerDrawMode
    {
        None, // Do not draw the ruler.

        // Draw the tick marks and outline of the ruler in the same colour as the wound blocks.
        // Wound blocks have higher priority than any ruler marks.
        // This mode can only be used when caller is doing block-based drawing.
        InWoundColour,

        InRulerColour, // Draw the tick marks and outline of the ruler in the same colour as their position in the ruler.
        CentimetersOnly // Draw the rulers in the default colour, as the image export asks.
    }
}
