namespace Silhouette.Gs1Barcode
{
    /// <summary>
    /// The Global Trade Identification Numbers of the devices, one per device type.
    /// </summary>
    public enum SilhouetteGTIN
    {
        /// <summary>
        /// SilhouetteConnect version 4 (GTIN 09420071400034).
        /// </summary>
        SilhouetteConnectV4,

        /// <summary>
        /// SilhouetteCentral version 4 (GTIN 09420071400041).
        /// </summary>
        SilhouetteCentralV4,

        /// <summary>
        /// The name SilhouetteConnect's UDI data provider uses for <see cref="SilhouetteConnectV4"/>.
        /// </summary>
        Connect = SilhouetteConnectV4,
    }
}
