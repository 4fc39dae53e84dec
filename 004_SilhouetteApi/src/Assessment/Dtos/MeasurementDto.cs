using Silhouette.Common;
using Silhouette.DataAccess.DataTypes;
using Silhouette.Shared.Settings;

namespace Silhouette.Api.Assessment.Dtos
{
    /// <summary>
    /// Contains all of the measurements associated with a wound
    /// </summary>
    public class MeasurementDto
    {
        /// <summary>
        /// Constructs the measurement dto
        /// </summary>
        /// <param name="measurements">Measurements to convert</param>
        /// <param name="settings">The unit settings that they should be converted to</param>
        public MeasurementDto(Measurements measurements, OrganisationSettings settings)
        {
            // Null measurements leave every string property null instead of throwing.
            if (measurements == null)
            {
                return;
            }

            // Each value is converted from its storage unit to the organisation's chosen unit and
            // formatted with a unit suffix.
            Area = MeasurementUtilities.ConvertAndFormatMeasurement(
                measurements.Area, MeasurementStorageUnits.Area,
                settings.AreaUnits, addSuffix: true);

            IslandArea = MeasurementUtilities.ConvertAndFormatMeasurement(
                measurements.IslandArea, MeasurementStorageUnits.Area,
                settings.AreaUnits, addSuffix: true);

            Perimeter = MeasurementUtilities.ConvertAndFormatMeasurement(
                measurements.Perimeter, MeasurementStorageUnits.Perimeter,
                settings.LengthUnits, addSuffix: true);

            MeanDepth = MeasurementUtilities.ConvertAndFormatMeasurement(
                measurements.AverageDepth, MeasurementStorageUnits.Depth,
                settings.DepthUnits, addSuffix: true);

            MaxDepth = MeasurementUtilities.ConvertAndFormatMeasurement(
                measurements.MaximumDepth, MeasurementStorageUnits.Depth,
                settings.DepthUnits, addSuffix: true);

            Volume = MeasurementUtilities.ConvertAndFormatMeasurement(
                measurements.Volume, MeasurementStorageUnits.Volume,
                settings.VolumeUnits, addSuffix: true);
            // A zero measurement forces length and width to a formatted zero, taking precedence
            // over any axes present.
            if (measurements.ZeroMeasurement)
            {
                Length = MeasurementUtilities.ConvertAndFormatMeasurement(0, MeasurementStorageUnits.Ruler,
                    settings.LengthUnits, addSuffix: true);

                Width = MeasurementUtilities.ConvertAndFormatMeasurement(0, MeasurementStorageUnits.Ruler,
                    settings.LengthUnits, addSuffix: true);
            }
            else if (measurements.Axes?.Length == 1)
            {
                Length = MeasurementUtilities.ConvertAndFormatMeasurement(
                    measurements.Axes[0].Length, MeasurementStorageUnits.Ruler,
                    settings.LengthUnits, addSuffix: true);

                Width = MeasurementUtilities.ConvertAndFormatMeasurement(
                    measurements.Axes[0].Width, MeasurementStorageUnits.Ruler,
                    settings.LengthUnits, addSuffix: true);
            }

            // Likewise the ruler value is filled only when exactly one ruler exists.
            if (measurements.Rulers?.Length == 1)
            {
                Ruler = MeasurementUtilities.ConvertAndFormatMeasurement(
                    measurements.Rulers[0].Length, MeasurementStorageUnits.Ruler,
                    settings.LengthUnits, addSuffix: true);
            }
        }

        /// <summary>
        /// Gets the area measurement
        /// </summary>
        public string Area { get; set; }

        /// <summary>
        /// Gets the island area measurement
        /// </summary>
        public string IslandArea { get; set; }

        /// <summary>
        /// Gets the perimeter measurement
        /// </summary>
        public string Perimeter { get; set; }

        /// <summary>
        /// Gets the ruler measurement
        /// </summary>
        public string Ruler { get; set; }

        /// <summary>
        /// Gets the length measurement
        /// </summary>
        public string Length { get; set; }

        /// <summary>
        /// Gets the width measurement
        /// </summary>
        public string Width { get; set; }

        /// <summary>
        /// Gets the mean depth measurement
        /// </summary>
        public string MeanDepth { get; set; }

        /// <summary>
        /// Gets the max depth measurement
        /// </summary>
        public string MaxDepth { get; set; }

        /// <summary>
        /// Gets the volume measurement
        /// </summary>
        public string Volume { get; set; }
    }
}
