namespace Silhouette.Common
{
    /// <summary> The internal measurement unit that Silhouette uses. </summary>
    public enum MeasurementUnit
    {
        cm,
        mm,
        mmwith1dp,
        cmSqr,
        mmSqr,
        cmCubed,
        mmCubed,

        // Units the callers use that have no value above.
        Metre,
        CubicMetre,
        Kibibytes,
        Mebibytes,
    }
}
