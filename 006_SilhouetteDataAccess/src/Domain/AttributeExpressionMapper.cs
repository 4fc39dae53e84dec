/*
 * Fills a dictionary of expression variables from attribute values. Add covers every data type
 * except ImageCapture and stores one value under the attribute's variable name. AddImageCapture
 * covers only ImageCapture: it gets summary measurements from the injected calculator, then
 * AddImageMeasurementVariables writes a fixed set of "_summary_" keys, converted from storage
 * units to the organisation's chosen units.
 */
using Silhouette.Common;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Measurements;
using Silhouette.Shared.Settings;
using System;
using System.Collections.Generic;

namespace Silhouette.DataAccess.Domain
{
    public class AttributeExpressionMapper : IAttributeExpressionMapper
    {
        private readonly IMeasurementCalculator measurementCalculator;
        private readonly OrganisationSettings organisationSettings;

        public AttributeExpressionMapper(IMeasurementCalculator measurementCalculator, OrganisationSettings organisationSettings)
        {
            // Both dependencies are required up front, so later calls can use them without null
            // checks.
            this.measurementCalculator = measurementCalculator ?? throw new ArgumentNullException(nameof(measurementCalculator));
            this.organisationSettings = organisationSettings ?? throw new ArgumentNullException(nameof(organisationSettings));
        }

        public void Add(IDictionary<string, object> variables, AttributeType attributeType, string value)
        {
            if (variables == null) throw new ArgumentNullException(nameof(variables));
            if (attributeType == null) throw new ArgumentNullException(nameof(attributeType));
            if (attributeType.DataType == AttributeTypeDataType.ImageCapture)
            {
                throw new InvalidOperationException("Must use the ImageCapture overload.");
            }

            // The indexer overwrites any existing entry, so adding the same attribute twice keeps
            // the last value instead of throwing.
            variables[attributeType.VariableName] = AttributeType.CreateActualValue(attributeType, value);
        }

        public void AddImageCapture(IDictionary<string, object> variables, AttributeType attributeType, int imageCount, IReadOnlyList<Outline> outlines, IReadOnlyList<Ruler> rulers)
        {
            if (variables == null) throw new ArgumentNullException(nameof(variables));
            if (attributeType == null) throw new ArgumentNullException(nameof(attributeType));
            if (attributeType.DataType != AttributeTypeDataType.ImageCapture)
            {
                throw new InvalidOperationException("Function only supports ImageCaptures.");
            }
            // Null outline or ruler lists become empty arrays, so a capture with no drawings still
            // produces a full set of summary variables.
            outlines = outlines ?? Array.Empty<Outline>();
            rulers = rulers ?? Array.Empty<Ruler>();

            // Uses the no-area-reduction summary for the given image count.
            DataTypes.Measurements measurements = measurementCalculator.GetSummaryMeasurementsNoAreaReduction(imageCount, outlines, rulers);

            AddImageMeasurementVariables(variables, attributeType.VariableName, measurements, organisationSettings);
        }

        /// <summary>
        /// Uses Add rather than the indexer, so calling this twice for the same variable name on
        /// one dictionary throws on the duplicate key. For variable name "wound", keys such as
        /// "wound", "_summary_area_wound" and "_summary_length_wound" are written.
        /// </summary>
        public static void AddImageMeasurementVariables(IDictionary<string, object> variables, string variableName, DataTypes.Measurements measurements, OrganisationSettings settings)
        {
            if (variables == null) throw new ArgumentNullException(nameof(variables));
            if (string.IsNullOrEmpty(variableName)) throw new ArgumentException("VariableName is required", nameof(variableName));
            if (measurements == null) throw new ArgumentNullException(nameof(measurements));

            // The bare variable name maps to its own name, not to a measurement.
            variables.Add(variableName, variableName);
            variables.Add($"_summary_area_{variableName}", measurements.Area.ConvertUnits(MeasurementStorageUnits.Area, settings.AreaUnits, true));
            variables.Add($"_summary_islandarea_{variableName}", measurements.IslandArea.ConvertUnits(MeasurementStorageUnits.Area, settings.AreaUnits, true));

            // Length and width are written only when there is exactly one axis. With zero or
            // several axes they are stored as null, so the keys still exist for expressions.
            if (measurements.Axes?.Length == 1)
            {
                variables.Add($"_summary_length_{variableName}", measurements.Axes[0].Length.ConvertUnits(MeasurementStorageUnits.Ruler, settings.LengthUnits, true));
                variables.Add($"_summary_width_{variableName}", measurements.Axes[0].Width.ConvertUnits(MeasurementStorageUnits.Ruler, settings.LengthUnits, true));
            }
            else
            {
                variables.Add($"_summary_length_{variableName}", null);
                variables.Add($"_summary_width_{variableName}", null);
            }
            
            variables.Add($"_summary_perimeter_{variableName}", measurements.Perimeter.ConvertUnits(MeasurementStorageUnits.Perimeter, settings.LengthUnits, true));
            variables.Add($"_summary_volume_{variableName}", measurements.Volume.ConvertUnits(MeasurementStorageUnits.Volume, settings.VolumeUnits, true));
            variables.Add($"_summary_maxdepth_{variableName}", measurements.MaximumDepth.ConvertUnits(MeasurementStorageUnits.Depth, settings.DepthUnits, true));
            variables.Add($"_summary_meandepth_{variableName}", measurements.AverageDepth.ConvertUnits(MeasurementStorageUnits.Depth, settings.DepthUnits, true));
            // A ruler length is taken only when there is exactly one ruler. Otherwise a null
            // double is passed on for unit conversion.
            variables.Add($"_summary_ruler_{variableName}", ((measurements.Rulers?.Length == 1) ? measurements.Rulers[0].Length : default(double?)).ConvertUnits(MeasurementStorageUnits.Ruler, settings.LengthUnits, true));
        }
    }
}
