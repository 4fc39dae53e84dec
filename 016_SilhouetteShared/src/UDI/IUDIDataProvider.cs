/*
 * Supplies the GS1 barcode parameters used to build the UDI barcode.
 */
namespace Silhouette.Shared.UDI
{
    using Gs1Barcode;

    public interface IUDIDataProvider
    {
        Gs1BarcodeParameters GetUDIBarcodeOptions();
    }
}
