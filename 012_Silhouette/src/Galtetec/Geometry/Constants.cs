namespace Galtetec.Geometry
{
    /// <summary>
    /// Constants related to the usage of Geometry
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Used in the Lineequation and vector classes 
        /// to define a laxer termin of equal ... uses
        /// on normal datatype double
        /// </summary>
        public const double EqualityTolerance = 0.0000001f;

        /// <summary>
        /// Used throughout the interpolation calculations
        /// of linegenerator and when creating perpendiculars
        /// to the path.
        /// </summary>
        public const double VectorOffset = 0.002;
    }
}
