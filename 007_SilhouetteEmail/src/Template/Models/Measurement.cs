namespace Silhouette.Email.Template.Models
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Encapsulates image measurements.
    /// </summary>
    [SuppressMessage(
        "StyleCop.CSharp.DocumentationRules",
        "SA1623:Property summary documentation must match accessors",
        Justification = "This is a data model which is representative of the API response.")]
    [SuppressMessage(
        "StyleCop.CSharp.DocumentationRules",
        "SA1649:File name must match first type name",
        Justification = "This is a data model which is representative of the API response.")]
    public class Measurement
    {
        /// <summary>
        /// Gets or sets area.
        /// </summary>
        public string Area { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets island area.
        /// </summary>
        public string IslandArea { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets perimeter.
        /// </summary>
        public string Perimeter { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets ruler.
        /// </summary>
        public string Ruler { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets length.
        /// </summary>
        public string Length { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets width.
        /// </summary>
        public string Width { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets mean depth.
        /// </summary>
        public string MeanDepth { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets max depth.
        /// </summary>
        public string MaxDepth { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets volume.
        /// </summary>
        public string Volume { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets area reduction.
        /// </summary>
        public string AreaReduction { get; set; } = string.Empty;
    }
}
