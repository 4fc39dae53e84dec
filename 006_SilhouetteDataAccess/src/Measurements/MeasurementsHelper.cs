using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common;
using Silhouette.Common.Measurements;
using Silhouette.DataAccess.Domain;
using log4net;
using NodaTime;
using NodaTime.Extensions;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess.Measurements
{
    using Measurements = Silhouette.DataAccess.DataTypes.Measurements;

    /// <summary>
    /// Methods for calculating Measurements
    /// </summary>
    public static class MeasurementsHelper
    {
        /// <summary>
        /// Gets the formatted area reduction string for a <see cref="Measurements"/> object.
        /// </summary>
        public static string GetFormattedAreaReductionString(Measurements measurements)
        {
            if (measurements == null)
            {
                throw new ArgumentNullException(nameof(measurements));
            }
            if (measurements.IsBaseline)
            {
                return "0% (Baseline)";
            }
            else if (measurements.AreaReduction.HasValue)
            {
                if (measurements.DaysSinceBaseline.HasValue)
                {
                    // Singular only for exactly one day; zero days reads "0 days".
                    var daysSinceBaselineStr = measurements.DaysSinceBaseline.Value == 1 ? "day" : "days";
                    return $"{measurements.AreaReduction.Value:F1}% in {measurements.DaysSinceBaseline.Value} {daysSinceBaselineStr}";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Calculate Area Reduction based on Baseline and Series dates
        /// </summary>
        /// <returns>
        /// The percentage reduction in area since baseline.
        /// </returns>
        public static AreaReduction CalculateAreaReduction(ImageBaseline baseline, Guid assessmentId, ZonedDateTime assessmentDate, double? assessmentArea, MeasurementUnit areaUnit)
        {
            if (baseline == null)
            {
                throw new ArgumentNullException(nameof(baseline));
            }
            if (!assessmentArea.HasValue)
            {
                return new AreaReduction(AreaReductionType.AssessmentHasNoArea);
            }

            // the assessment is the baseline itself
            if (baseline.AssessmentId == assessmentId)
            {
                return new AreaReduction(AreaReductionType.Baseline)
                {
                    DaysSinceBaseline = 0,
                    Reduction = 0
                };
            }

            // assessment is not in the closest baseline range
            var woundAssessmentInstant = baseline.WoundBaselineDate.ToInstant();
            var seriesAssessmentInstant = assessmentDate.ToInstant();
            var baselineAssessmentInstant = baseline.AssessmentDate?.ToInstant();
            // An assessment earlier than the wound baseline date counts as before baseline; one
            // earlier only than the baseline assessment does so only when its area is zero or
            // less.
            if (woundAssessmentInstant > seriesAssessmentInstant || (baselineAssessmentInstant > seriesAssessmentInstant && (assessmentArea <= 0)))
            {
                return new AreaReduction(AreaReductionType.BeforeBaseline);
            }

            // image has no baseline data
            if (baseline.Area is null || baseline.AssessmentDate is null || baselineAssessmentInstant is null)
            {
                return new AreaReduction(AreaReductionType.NoBaselineData);
            }

            // conversions must succeed since caller has ensured previously
            var baselineAreaInStorageUnits = MeasurementUtilities.ConvertUnits(baseline.Area, MeasurementStorageUnits.Area, areaUnit, true);
            if (!baselineAreaInStorageUnits.HasValue)
            {
                throw new InvalidOperationException("Area conversion failed.");
            }
            var areaBaseline = baselineAreaInStorageUnits.GetValueOrDefault();

            // Avoids a division by zero in the reduction formula below.
            if (areaBaseline == 0)
            {
                // Guard against zero values (e.g. in cases where length/width are set but Area is zero)
                return new AreaReduction(AreaReductionType.NoBaselineData);
            }

            var assessmentAreaInStorageUnits = MeasurementUtilities.ConvertUnits(assessmentArea, MeasurementStorageUnits.Area, areaUnit, true);
            if (!assessmentAreaInStorageUnits.HasValue)
            {
                throw new InvalidOperationException("Area conversion failed.");
            }
            var areaAssessment = assessmentAreaInStorageUnits.GetValueOrDefault();

            // Both dates are put in the assessment's zone before comparing local times, so the day
            // count is not shifted by a zone difference.
            var baselineAssessmentDate = baseline.AssessmentDate.Value.Zone.Id == assessmentDate.Zone.Id
                ? baseline.AssessmentDate.Value
                : new ZonedDateTime(baseline.AssessmentDate.Value.ToInstant(),
                    assessmentDate.Zone);

            // Counts whole calendar days between the local date-times; a partial day is dropped.
            var period = Period.Between(baselineAssessmentDate.LocalDateTime,
                assessmentDate.LocalDateTime, PeriodUnits.Days);

            // Example: baseline 10 and assessment 7.5 give 100 × (1 − 0.75) = 25.0; a larger
            // assessment gives a negative reduction.
            return new AreaReduction(AreaReductionType.Reduction)
            {
                DaysSinceBaseline = period.Days,
                Reduction = Math.Round(100 * (1 - (areaAssessment / areaBaseline)), 1)
            };
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(MeasurementsHelper));

        /// <summary>
        /// Parses the unit for a particular measurement.
        /// </summary>
        /// <param name="measurement"> The type of measurement e.g. "length" </param>
        /// <param name="unit"> The value of the measurement unit from inside the XML </param>
        /// <param name="defaultUnit"> The default unit used if none is specified in the XML </param>
        /// <returns> The measurement unit for the particular measurement type</returns>
        private static MeasurementUnit TryParseMeasurementUnit(MeasurementTypes measurement, string unit, MeasurementUnit defaultUnit)
        {
            if (string.IsNullOrEmpty(unit))
            {
                return defaultUnit;
            }

            var validUnits = MeasurementUtilities.GetValidUnits(measurement);
            var unitLower = unit.ToLowerInvariant();

            // Only mm and cm prefixes are accepted at all, whatever units the measurement type
            // allows.
            if (unitLower != "mm" && unitLower != "cm")
            {
                log.ErrorFormat("Invalid measurement unit \"{0}\"", unit);
                throw new InvalidTemplateException("Invalid measurement unit \"" + unit + "\"");
            }

            // For all possible valid units for a measurement, check the one that starts with the units required
            // this catches things like mmHg for the pressure case. the equality is case independent
            foreach (var validUnit in validUnits)
            {
                if (validUnit.ToString().StartsWith(unit, StringComparison.InvariantCultureIgnoreCase))
                {
                    return validUnit;
                }
            }

            // should not get here
            log.ErrorFormat("Invalid measurement unit \"{0}\"", unit);
            throw new InvalidTemplateException("Invalid measurement unit \"" + unit + "\"");
        }

        /// <summary>
        /// Convert a measurement from database storage format to display format.
        /// </summary>
        /// <param name="value">Measurement value in database storage units, or NULL to get a Measurement containing only the units.</param>
        /// <param name="measurementType">Type of measurement (e.g. length)</param>
        /// <param name="storageUnits">Storage units of the measurement</param>
        /// <param name="defaultDisplayUnits">Display units to use if none specified</param>
        /// <param name="desiredDisplayUnits">Display units to use (may be null for default)</param>
        /// <returns>Measurement formatted as a number (no unit)</returns>
        public static string GetMeasurement(double? value, MeasurementTypes measurementType, MeasurementUnit storageUnits, MeasurementUnit defaultDisplayUnits, string desiredDisplayUnits)
        {
            var displayUnits = TryParseMeasurementUnit(measurementType, desiredDisplayUnits, defaultDisplayUnits);
            var unitsLength = MeasurementUtilities.MeasurementUnitString(displayUnits, true).Length;

            var formatted = MeasurementUtilities.ConvertAndFormatMeasurement(value, storageUnits, displayUnits, true, string.Empty);
            // Drops the trailing unit text by its length, so the formatted value must end with
            // exactly that unit string.
            return formatted.Substring(0, formatted.Length - unitsLength);
        }
    }
}
