namespace Silhouette.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Silhouette.Common.Measurements;

    public static class MeasurementUtilities
    {
        /// <summary>
        /// float.MinValue is treated as a "no value" marker along with null and NaN.
        /// </summary>
        public static bool MeasurementIsValid(double? value)
        {
            return value != null && !double.IsNaN(value.Value) && value.Value != float.MinValue;
        }

        /// <summary>
        /// Returns null for unlisted types and an empty list for AreaReduction, which has no unit.
        /// </summary>
        public static IEnumerable<MeasurementUnit> GetValidUnits(MeasurementTypes measurementType)
        {
            switch (measurementType)
            {
                case MeasurementTypes.Area:
                case MeasurementTypes.IslandArea:
                    return new List<MeasurementUnit>() { MeasurementUnit.cmSqr, MeasurementUnit.mmSqr };

                case MeasurementTypes.AreaReduction:
                    return new List<MeasurementUnit>();

                case MeasurementTypes.Perimeter:
                case MeasurementTypes.Length:
                case MeasurementTypes.Width:
                case MeasurementTypes.Ruler:
                case MeasurementTypes.MaxDepth:
                case MeasurementTypes.MeanDepth:
                    return new List<MeasurementUnit>() { MeasurementUnit.cm, MeasurementUnit.mm };

                case MeasurementTypes.Volume:
                    return new List<MeasurementUnit>() { MeasurementUnit.cmCubed, MeasurementUnit.mmCubed };

                default:
                    return null;
            }
        }

        /// <summary>
        /// This method converts a double to a string using the desired presentation units and number of decimal places
        /// It will always round to the number of decimal places being displayed
        /// </summary>
        /// <param name="value">The value to be converted</param>
        /// <param name="unitFrom">The unit the value is currently stored in</param>
        /// <param name="unitTo">The unit we wish to convert to</param>
        /// <param name="superscript">Should the units use superscript display format</param>
        /// <param name="displayForNoValue">the string that should be displayed if the value is NaN or null</param>
        /// <param name="addSuffix">Should the unit follow the number</param>
        /// <returns>A unit appropriate string containing the measurement with units</returns>
        public static string ConvertAndFormatMeasurement(double? value, MeasurementUnit unitFrom, MeasurementUnit unitTo, bool superscript = false, string displayForNoValue = "-", bool addSuffix = true)
        {
            if (!MeasurementIsValid(value))
            {
                return displayForNoValue;
            }

            // Rounds to the display precision first so the format string never rounds a second
            // time.
            value = ConvertUnits(value.Value, unitFrom, unitTo, true);

            var formatString = GetFormatString(unitTo);

            return value.Value.ToString(formatString) + (addSuffix ? MeasurementUnitString(unitTo, superscript) : string.Empty);
        }

        /// <summary>
        /// This method takes an unsigned double value and formats it using the desired presentation units and number
        /// of decimal places.
        /// It will always round to the number of decimal places being displayed
        /// </summary>
        /// <param name="value">The value to be formatted, format is a positive number</param>
        /// <param name="unitTo">The unit that the measurement is currently stored in</param>
        /// <param name="superscript">Should the units use superscript display format</param>
        /// <param name="displayForNoValue">the string that should be displayed if the value is NaN or null</param>
        /// <returns>A unit appropriate string containing the measurement with units</returns>
        public static string FormatMeasurement(double? value, MeasurementUnit unitTo, bool superscript, string displayForNoValue = "-")
        {
            return ConvertAndFormatMeasurement(value, unitTo, unitTo, superscript, displayForNoValue);
        }

        /// <summary>
        /// This method converts a value from one unit type to another.
        /// </summary>
        /// <param name="value">the value to transform</param>
        /// <param name="unitFrom">the units that it currently has</param>
        /// <param name="unitTo">the units that you would like it to have</param>
        /// <param name="roundToOutputDisplayUnits">true if the result should be rounded to the
        /// number of decimal places that the destination should be presented at; false to get the exact result.</param>
        /// <returns>the new value with its unit type</returns>
        public static double? ConvertUnits(this double? value, MeasurementUnit unitFrom, MeasurementUnit unitTo, bool roundToOutputDisplayUnits = false)
        {
            if (!MeasurementIsValid(value))
            {
                return value;
            }

            // Throws ArgumentException for pairs with no factor, for example length to area.
            double conversionFactor = ConversionFactor(unitFrom, unitTo);
            value = value * conversionFactor;

            if (roundToOutputDisplayUnits)
            {
                // For example 2.345 cm to mm gives 23.45, rounded to 0 places gives 23.
                int decimalPlaces = ConversionDecimalPlaces(unitTo);
                value = Math.Round(value.Value, decimalPlaces);
            }

            return value;
        }

        /// <summary>
        /// Returns an empty string for units without a label.
        /// </summary>
        public static string MeasurementUnitString(MeasurementUnit unit, bool superscript = false)
        {
            switch (unit)
            {
                case MeasurementUnit.cm:
                    return "cm";
                case MeasurementUnit.mm:
                case MeasurementUnit.mmwith1dp:
                    return "mm";
                case MeasurementUnit.cmSqr:
                    if (!superscript)
                    {
                        return "cm2";
                    }
                    else
                    {
                        return "cm²";
                    }

                case MeasurementUnit.mmSqr:
                    if (!superscript)
                    {
                        return "mm2";
                    }
                    else
                    {
                        return "mm²";
                    }

                case MeasurementUnit.cmCubed:
                    if (!superscript)
                    {
                        return "cm3";
                    }
                    else
                    {
                        return "cm³";
                    }

                case MeasurementUnit.mmCubed:
                    if (!superscript)
                    {
                        return "mm3";
                    }
                    else
                    {
                        return "mm³";
                    }
            }

            return string.Empty;
        }

        /// <summary>
        /// This method returns what the correct format would look like for a measurement.
        /// </summary>
        /// <param name="unitsTo">the current unit the value is stored in</param>
        /// <returns>the correct formatting string</returns>
        public static string GetFormatString(MeasurementUnit unitsTo)
        {
            // in these cases the units should be displayed using dps
            switch (unitsTo)
            {
                case MeasurementUnit.cm:
                case MeasurementUnit.cmSqr:
                case MeasurementUnit.cmCubed:
                    return "0.0";
            }

            // in these cases the units should be displayed using no dps (rounded to the nearest number)
            switch (unitsTo)
            {
                case MeasurementUnit.mm:
                case MeasurementUnit.mmSqr:
                case MeasurementUnit.mmCubed:
                    return "0";
            }

            if (unitsTo == MeasurementUnit.mmwith1dp)
            {
                return "0.0";
            }

            throw new ArgumentException(string.Format("Unknown MeasUnit type : {0}", unitsTo));
        }

        /// <summary>
        /// This method returns the conversion factor for the current unit.
        /// </summary>
        /// <param name="unitsFrom">the calculation stored value format</param>
        /// <param name="unitsTo">the result of the calculation is being stored in</param>
        /// <returns>the conversion result</returns>
        private static double ConversionFactor(MeasurementUnit unitsFrom, MeasurementUnit unitsTo)
        {
            // Equal units give 1 before any pair is checked, so same-unit formatting never throws.
            if (unitsFrom == unitsTo)
            {
                return 1;
            }

            // cm -> mm
            if (unitsFrom == MeasurementUnit.cm && unitsTo == MeasurementUnit.mm)
            {
                return 10;
            }

            // mmwith1dp is scaled like mm; only the display precision differs.
            if (unitsFrom == MeasurementUnit.cm && unitsTo == MeasurementUnit.mmwith1dp)
            {
                return 10;
            }

            // mm -> cm
            if (unitsFrom == MeasurementUnit.mm && unitsTo == MeasurementUnit.cm)
            {
                return 0.1;
            }

            if (unitsFrom == MeasurementUnit.mm && unitsTo == MeasurementUnit.mmwith1dp)
            {
                return 1;
            }

            if (unitsFrom == MeasurementUnit.mmwith1dp && unitsTo == MeasurementUnit.mm)
            {
                return 1;
            }

            if (unitsFrom == MeasurementUnit.cmSqr && unitsTo == MeasurementUnit.mmSqr)
            {
                return 100;
            }

            if (unitsFrom == MeasurementUnit.mmSqr && unitsTo == MeasurementUnit.cmSqr)
            {
                return 0.01;
            }

            if (unitsFrom == MeasurementUnit.cmCubed && unitsTo == MeasurementUnit.mmCubed)
            {
                return 1000;
            }

            if (unitsFrom == MeasurementUnit.mmCubed && unitsTo == MeasurementUnit.cmCubed)
            {
                return 0.001;
            }

            // Conversions from cm-based units into mmwith1dp other than cm, and from mmwith1dp to
            // cm, are not listed and throw here.
            throw new ArgumentException(string.Format("Cannot convert from {0} to {1}", unitsFrom, unitsTo));
        }

        /// <summary>
        /// Must agree with GetFormatString so rounding and display use the same number of places.
        /// </summary>
        public static int ConversionDecimalPlaces(MeasurementUnit unitsTo)
        {
            // in these cases the units should be displayed using dps
            switch (unitsTo)
            {
                case MeasurementUnit.cm:
                case MeasurementUnit.cmSqr:
                case MeasurementUnit.cmCubed:
                    return 1;
            }

            // in these cases the units should be displayed using no dps (rounded to the nearest number)
            switch (unitsTo)
            {
                case MeasurementUnit.mm:
                case MeasurementUnit.mmSqr:
                case MeasurementUnit.mmCubed:
                    return 0;
            }

            if (unitsTo == MeasurementUnit.mmwith1dp)
            {
                return 1;
            }

            throw new ArgumentException(string.Format("Unknown MeasUnit type : {0}", unitsTo));
        }
    }
}
