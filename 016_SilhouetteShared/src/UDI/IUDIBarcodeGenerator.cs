/*
 * Produces a GS1 barcode result for the UDI without taking any arguments.
 */
namespace Silhouette.Shared.UDI
{
    using Gs1Barcode;

    public interface IUDIBarcodeGenerator
    {
        Gs1BarcodeResult GetUDIBarcode();
    }
}
