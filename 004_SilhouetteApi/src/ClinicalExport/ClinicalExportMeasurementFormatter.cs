/*
 * Turns a clinical export measurement into invariant-culture strings. Count methods format
 * integers directly and never return null. Measured methods return null when the value is absent;
 * otherwise they pass the stored value, its storage unit and the organisation's chosen output unit
 * to ScaleAndFormatMeasurement. That method picks one of two paths from the CsvExportDecimalPlaces
 * setting. One path converts with display rounding and uses a per-unit format string; the other
 * converts without rounding, then rounds to a per-unit number of places. Perimeter can fold the
 * island perimeter into its total, and AreaReduction is formatted to one place with no unit
 * conversion.
 */
using Silhouette.Common;
using Silhouette.Common.Settings;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Measurements;
using Silhouette.Shared.Settings;
using System;
using System.Globalization;

namespace Silhouette.Api.ClinicalExport
{
    public static class ClinicalExportMeasurementFormatter
    {
        #region Area
        /// <summary>
        /// Converts from the Area storage unit to the organisation's AreaUnits; IslandArea below
        /// uses the same units and path.
        /// </summary>
        public static string Area(ClinicalExportMeasurement measurement, OrganisationSettings settings)
        {
            if (!measurement.Area.HasValue)
            {
                return null;
            }

            return ScaleAndFormatMeasurement(
                measurement.Area.Value,
                settings.CsvExportDecimalPlaces,
                MeasurementStorageUnits.Area,
                settings.AreaUnits);
        }
        /// <summary>
        /// Counts are written with InvariantCulture so no culture-specific digit grouping appears,
        /// and none of the count methods depends on organisation settings.
        /// </summary>
        public static string ImageCount(ClinicalExportMeasurement measurement)
        {
            return measurement.ImageCount.ToString(CultureInfo.InvariantCulture);
        }
        public static string RulerCount(ClinicalExportMeasurement measurement)
        {
            return measurement.RulerCount.ToString(CultureInfo.InvariantCulture);
        }
        public static string IslandCount(ClinicalExportMeasurement measurement)
        {
            return measurement.IslandCount.ToString(CultureInfo.InvariantCulture);
        }
        public static string FragmentCount(ClinicalExportMeasurement measurement)
        {
            return measurement.FragmentCount.ToString(CultureInfo.InvariantCulture);
        }
        public static string IslandArea(ClinicalExportMeasurement measurement, OrganisationSettings settings)
        {
            if (!measurement.IslandArea.HasValue)
            {
                return null;
            }

            return ScaleAndFormatMeasurement(
                measurement.IslandArea.Value,
                settings.CsvExportDecimalPlaces,
                MeasurementStorageUnits.Area,
                settings.AreaUnits);
        }

        public static string ImageWithOutlineCount(ClinicalExportMeasurement measurement)
        {
            return measurement.ImageWithOutlineCount.ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        /// <summary>
        /// The island perimeter is added unless IgnoreIslandsInPerimeterCalculations is set or no
        /// island perimeter exists; e.g. Perimeter 10 and IslandPerimeter 4 in storage units give
        /// 14 before conversion. A missing main perimeter returns null even when an island
        /// perimeter is present.
        /// </summary>
        public static string Perimeter(ClinicalExportMeasurement measurement, OrganisationSettings settings)
        {
            if (!measurement.Perimeter.HasValue)
            {
                return null;
            }

            double perimeter;
            if (!settings.IgnoreIslandsInPerimeterCalculations && measurement.IslandPerimeter.HasValue)
            {
                perimeter = measurement.Perimeter.Value + measurement.IslandPerimeter.Value;
            }
            else
            {
                perimeter = measurement.Perimeter.Value;
            }

            return ScaleAndFormatMeasurement(
                perimeter,
                settings.CsvExportDecimalPlaces,
                MeasurementStorageUnits.Perimeter,
                settings.LengthUnits);
        }

        /// <summary>
        /// Reports the island perimeter on its own whatever the ignore flag says, so with that flag
        /// clear the same value is also counted inside Perimeter's total.
        /// </summary>
        public static string IslandPerimeter(ClinicalExportMeasurement measurement, OrganisationSettings settings)
        {
            if (!measurement.IslandPerimeter.HasValue)
            {
                return null;
            }

            return ScaleAndFormatMeasurement(
                measurement.IslandPerimeter.Value,
                settings.CsvExportDecimalPlaces,
                MeasurementStorageUnits.Perimeter,
                settings.LengthUnits);
        }

        /// <summary>
        /// MaxDepth and MeanDepth share the Depth storage unit and the organisation's DepthUnits.
        /// </summary>
        public static string MaxDepth(ClinicalExportMeasurement measurement, OrganisationSettings settings)
        {
            if (!measurement.MaxDepth.HasValue)
            {
                return null;
            }

            return ScaleAndFormatMeasurement(
                measurement.MaxDepth.Value,
                settings.CsvExportDecimalPlaces,
                MeasurementStorageUnits.Depth,
                settings.DepthUnits);
        }

        public static string MeanDepth(ClinicalExportMeasurement measurement, OrganisationSettings settings)
        {
            if (!measurement.MeanDepth.HasValue)
            {
                return null;
            }

            return ScaleAndFormatMeasurement(
                measurement.MeanDepth.Value,
                settings.CsvExportDecimalPlaces,
                MeasurementStorageUnits.Depth,
                settings.DepthUnits);
        }

        /// <summary>
        /// Length, Width and RulerLength use the Ruler storage unit but output in LengthUnits, the
        /// same target as the perimeters.
        /// </summary>
        public static string Length(ClinicalExportMeasurement measurement, OrganisationSettings settings)
        {
            if (!measurement.Length.HasValue)
            {
                return null;
            }

            return ScaleAndFormatMeasurement(
                measurement.Length.Value,
                settings.CsvExportDecimalPlaces,
                MeasurementStorageUnits.Ruler,
                settings.LengthUnits);
        }

        public static string Width(ClinicalExportMeasurement measurement, OrganisationSettings settings)
        {
            if (!measurement.Width.HasValue)
            {
                return null;
            }

            return ScaleAndFormatMeasurement(
                measurement.Width.Value,
                settings.CsvExportDecimalPlaces,
                MeasurementStorageUnits.Ruler,
                settings.LengthUnits);
        }

        public static string RulerLength(ClinicalExportMeasurement measurement, OrganisationSettings settings)
        {
            if (!measurement.RulerLength.HasValue)
            {
                return null;
            }

            return ScaleAndFormatMeasurement(
                measurement.RulerLength.Value,
                settings.CsvExportDecimalPlaces,
                MeasurementStorageUnits.Ruler,
                settings.LengthUnits);
        }

        public static string Volume(ClinicalExportMeasurement measurement, OrganisationSettings settings)
        {
            if (!measurement.Volume.HasValue)
            {
                return null;
            }

            return ScaleAndFormatMeasurement(
                measurement.Volume.Value,
                settings.CsvExportDecimalPlaces,
                MeasurementStorageUnits.Volume,
                settings.VolumeUnits);
        }

        /// <summary>
        /// Bypasses unit conversion and the organisation's decimal-places setting: a null
        /// AreaReduction or a null Reduction gives null, otherwise the value is rounded to one
        /// place, e.g. 12.34 becomes "12.3".
        /// </summary>
        public static string AreaReduction(ClinicalExportMeasurement measurement)
        {
            if (measurement.AreaReduction?.Reduction == null)
            {
                return null;
            }

            const int decimalPlaces = 1;
            return ToString(measurement.AreaReduction.Reduction.Value, decimalPlaces, "0.0");
        }

        /// <summary>
        /// OneDp converts without display rounding, then applies DecimalPlaces; DisplayResolution
        /// uses the display conversion and format. FullResolution always throws
        /// NotSupportedException, and a value outside the enum throws ArgumentOutOfRangeException,
        /// so callers see an exception rather than a null for those settings.
        /// </summary>
        private static string ScaleAndFormatMeasurement(
            double value,
            CSVExportDecimalPlaces exportDecimalPlaces,
            MeasurementUnit storageUnit,
            MeasurementUnit outputUnit)
        {
            switch (exportDecimalPlaces)
            {
                case CSVExportDecimalPlaces.OneDp:
                    return ScaleAndFormatMeasurementToExport1Dp(value, storageUnit, outputUnit);

                case CSVExportDecimalPlaces.DisplayResolution:
                    return ScaleAndFormatMeasurementToMatchDisplay(value, storageUnit, outputUnit);

                case CSVExportDecimalPlaces.FullResolution:
                    throw new NotSupportedException("Full resolution export is not currently supported");

                default:
                    throw new ArgumentOutOfRangeException(nameof(exportDecimalPlaces), exportDecimalPlaces, null);
            }
        }

        private static string ScaleAndFormatMeasurementToMatchDisplay(
            double value,
            MeasurementUnit storageUnit,
            MeasurementUnit outputUnit)
        {
            // Rounding to display units is done by ConvertUnits itself, GetFormatString supplies
            // the pattern for the output unit, and a null conversion result comes back as a null
            // string.
            double? measurementInCorrectUnits =
                MeasurementUtilities.ConvertUnits(value, storageUnit, outputUnit, roundToOutputDisplayUnits: true);

            string formatString = MeasurementUtilities.GetFormatString(outputUnit);

            if (!measurementInCorrectUnits.HasValue)
            {
                return null;
            }

            return measurementInCorrectUnits.Value.ToString(formatString, CultureInfo.InvariantCulture);
        }

        private static string ScaleAndFormatMeasurementToExport1Dp(
            double value,
            MeasurementUnit storageUnit,
            MeasurementUnit outputUnit)
        {
            // Converted without display rounding so that ToString rounds only once, to the places
            // DecimalPlaces gives for the output unit, e.g. two for mm rather than one.
            double? measurementInCorrectUnits =
                MeasurementUtilities.ConvertUnits(value, storageUnit, outputUnit, roundToOutputDisplayUnits: false);

            if (!measurementInCorrectUnits.HasValue)
            {
                return null;
            }

            (int decimalPlaces, string decimalPlacesFormat) = DecimalPlaces(outputUnit);

            return ToString(measurementInCorrectUnits.Value, decimalPlaces, decimalPlacesFormat);
        }

        private static string ToString(double scaledMeasurement, int decimalPlaces, string format)
        {
            // Math.Round rounds half to even by default, so 2.25 to one place becomes 2.2; the
            // format then pads with trailing zeros, e.g. 3 with "0.0" becomes "3.0", and
            // InvariantCulture fixes the decimal separator as a dot.
            double measurementRoundedToDp = Math.Round(scaledMeasurement, decimalPlaces);
            string formattedOutput = measurementRoundedToDp.ToString(format, CultureInfo.InvariantCulture);
            return formattedOutput;
        }

        /// <summary>
        /// Each listed unit maps to a places count and a zero-padded format of the same width. Any
        /// unlisted unit throws ArgumentOutOfRangeException, which then surfaces from every
        /// measured column formatted under OneDp with that unit.
        /// </summary>
        private static (int decimalPlaces, string format) DecimalPlaces(MeasurementUnit unit)
        {
            switch (unit)
            {
                case MeasurementUnit.mm:
                    return (2, "0.00");

                case MeasurementUnit.cm:
                case MeasurementUnit.Metre:
                case MeasurementUnit.Kibibytes:
                case MeasurementUnit.Mebibytes:
                    return (1, "0.0");

                case MeasurementUnit.CubicMetre:
                    return (3, "0.000");

                case MeasurementUnit.cmSqr:
                    return (4, "0.0000");
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit));
            }
        }
    }
}
