namespace Silhouette.Gs1Barcode
{
    /// <summary>
    /// Generates a GS1 barcode image for an authenticated device.
    /// </summary>
    public interface IGs1BarcodeGenerator
    {
        /// <summary>
        /// Generates the barcode described by the parameters.
        /// </summary>
        /// <param name="parameters">Barcode generation parameters.</param>
        /// <returns>The barcode image with its encoded string, HRI and element string.</returns>
        Gs1BarcodeResult GenerateBarcode(Gs1BarcodeParameters parameters);
    }
}
