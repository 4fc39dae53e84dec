/*
 * Holds one measurement set identified by an attribute type variable, id and name. Its ten
 * MeasurementValue slots each start as an empty instance, so IntegrationAssessment never meets a
 * null value while writing them.
 */
using System;

namespace Silhouette.Api.Integration
{
    public class Measurement
    {
        /// <summary>
        /// Attribute names on each measurement element of the assessment XML. WriteMeasurements
        /// uses these constants, and ReadMeasurements reads the same literal strings back.
        /// </summary>
        public const string AttributeTypeNameElement = "name";

        public const string AttributeTypeIdElement = "attributeTypeId";

        public Guid AttributeTypeId { get; set; }

        public string AttributeTypeVariable { get; set; }

        public string AttributeTypeName { get; set; }

        public MeasurementValue Area { get; set; } = new MeasurementValue();

        public MeasurementValue IslandArea { get; set; } = new MeasurementValue();

        public MeasurementValue Perimeter { get; set; } = new MeasurementValue();

        public MeasurementValue Ruler { get; set; } = new MeasurementValue();

        public MeasurementValue Length { get; set; } = new MeasurementValue();

        public MeasurementValue Width { get; set; } = new MeasurementValue();

        public MeasurementValue MeanDepth { get; set; } = new MeasurementValue();

        public MeasurementValue MaxDepth { get; set; } = new MeasurementValue();

        public MeasurementValue Volume { get; set; } = new MeasurementValue();

        public MeasurementValue AreaReduction { get; set; } = new MeasurementValue();
    }
}
