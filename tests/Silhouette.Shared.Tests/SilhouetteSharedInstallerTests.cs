using System;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Silhouette.Gs1Barcode;
using Silhouette.Shared.Infrastructure;
using Silhouette.Shared.UDI;
using Xunit;

namespace Silhouette.Shared.Tests
{
    public class SilhouetteSharedInstallerTests
    {
        /// <summary>Plays the application's UDI data provider, as SilhouetteConnect registers its own.</summary>
        private sealed class DataProvider : IUDIDataProvider
        {
            public string Serial;

            public Gs1BarcodeParameters GetUDIBarcodeOptions()
            {
                return new Gs1BarcodeParameters
                {
                    GTIN = SilhouetteGTIN.Connect,
                    SerialNumber = Serial ?? throw new UDISerialMissingException(),
                    Version = new Version("4.20.28.0"),
                };
            }
        }

        private static IWindsorContainer Install(DataProvider dataProvider)
        {
            var container = new WindsorContainer();
            container.Install(new SilhouetteSharedInstaller());
            // The installer does not provide a data provider, so the test registers one after
            // installing.
            container.Register(Component.For<IUDIDataProvider>().Instance(dataProvider));
            return container;
        }

        [Fact]
        public void Installer_registers_the_gs1_and_udi_services_so_the_udi_barcode_resolves_and_generates()
        {
            using (var container = Install(new DataProvider { Serial = "0123456789" }))
            {
                Assert.IsType<Gs1BarcodeGenerator>(container.Resolve<IGs1BarcodeGenerator>());

                Gs1BarcodeResult result = container.Resolve<IUDIBarcodeGenerator>().GetUDIBarcode();

                // These are GS1 application identifiers: (01) GTIN, (21) serial number, (8012)
                // software version.
                Assert.Equal("(01)09420071400034(21)0123456789(8012)4.20.28.0", result.ApplicationIdentifier);
                // The human-readable lines put a space after each identifier.
                Assert.Equal(new[] { "(01) 09420071400034", "(21) 0123456789", "(8012) 4.20.28.0" }, result.HRI);
                // The image starts with "BM", the bitmap file header.
                Assert.Equal((byte)'B', result.Image[0]);
                Assert.Equal((byte)'M', result.Image[1]);
            }
        }

        [Fact]
        public void The_udi_barcode_is_null_when_the_device_has_no_serial_number()
        {
            using (var container = Install(new DataProvider()))
            {
                // A missing serial number gives null rather than an exception.
                Assert.Null(container.Resolve<IUDIBarcodeGenerator>().GetUDIBarcode());
            }
        }
    }
}
