/*
 * Holds one measured quantity as display text, raw value and unit, each defaulting to an empty
 * string.
 */
using System.Xml.Serialization;

namespace Silhouette.Api.Integration
{
    public class MeasurementValue
    {
        public const string DefaultValue = "-";

        public string DisplayValue { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        public string Unit { get; set; } = string.Empty;
    }
}
