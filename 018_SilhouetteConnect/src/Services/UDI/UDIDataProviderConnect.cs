/*
 * Supplies GS1 barcode parameters for the Connect UDI label: the Connect GTIN, a serial number
 * from the injected repository and a hard-coded version.
 */
using System;
using Silhouette.Gs1Barcode;
using Silhouette.Shared.UDI;

namespace Silhouette.Connect.Services.UDI
{
    public class UDIDataProviderConnect : IUDIDataProvider
    {
        private readonly IUDISerialNumberRepository serialNumberRepository;

        public UDIDataProviderConnect(IUDISerialNumberRepository serialNumberRepository)
        {
            this.serialNumberRepository = serialNumberRepository ?? throw new ArgumentNullException(nameof(serialNumberRepository));
        }

        public Gs1BarcodeParameters GetUDIBarcodeOptions()
        {
            // The repository is queried on every call with no catch here, so a missing-serial
            // exception reaches the caller.
            return new Gs1BarcodeParameters
            {
                GTIN = SilhouetteGTIN.Connect,
                SerialNumber = serialNumberRepository.GetSerialNumber(),
                Version = new Version("4.20.28.0"),
            };
        }
    }
}
