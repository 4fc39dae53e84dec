/*
 * Names the unit for each measurement kind: area in square millimetres, perimeter, ruler and depth
 * in millimetres, and volume in cubic millimetres.
 */
using Silhouette.Common;

// ReSharper disable once CheckNamespace

namespace Silhouette.DataAccess.DataTypes
{
    public static class MeasurementStorageUnits
    {
        public static readonly MeasurementUnit Area = MeasurementUnit.mmSqr;
        public static readonly MeasurementUnit Perimeter = MeasurementUnit.mm;
        public static readonly MeasurementUnit Ruler = MeasurementUnit.mm;
        public static readonly MeasurementUnit Depth = MeasurementUnit.mm;
        public static readonly MeasurementUnit Volume = MeasurementUnit.mmCubed;
    }
}
