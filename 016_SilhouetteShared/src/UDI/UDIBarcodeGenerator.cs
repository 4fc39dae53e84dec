namespace Silhouette.Shared.UDI
{
    using System;
    using Gs1Barcode;
    using log4net;

    /// <summary>
    /// Builds this device's label barcode from the options the application's UDI data provider supplies.
    /// </summary>
    public class UDIBarcodeGenerator : IUDIBarcodeGenerator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UDIBarcodeGenerator));

        private readonly IUDIDataProvider dataProvider;
        private readonly IGs1BarcodeGenerator barcodeGenerator;

        public UDIBarcodeGenerator(IUDIDataProvider dataProvider, IGs1BarcodeGenerator barcodeGenerator)
        {
            this.dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
            this.barcodeGenerator = barcodeGenerator ?? throw new ArgumentNullException(nameof(barcodeGenerator));
        }

        /// <summary>
        /// Returns null when the device has no UDI serial number yet, so callers can show their page without the
        /// barcode.
        /// </summary>
        public Gs1BarcodeResult GetUDIBarcode()
        {
            try
            {
                return barcodeGenerator.GenerateBarcode(dataProvider.GetUDIBarcodeOptions());
            }
            catch (UDISerialMissingException exception)
            {
                Log.Error("The UDI serial number is missing", exception);
                return null;
            }
        }
    }
}
