/*
 * Computer-bound license whose product name is "SilhouetteConnect"; it differs from the Central
 * variant only in that name, and all device handling comes from SilhouetteComputerLicense.
 */
namespace Silhouette.License {
    public class SilhouetteConnectLicense : SilhouetteComputerLicense
    {
        public const string SilhouetteConnectProductName = "SilhouetteConnect";

        public SilhouetteConnectLicense()
        {
        }

        public SilhouetteConnectLicense(string filename)
			: base(filename)
        {
        }

		public SilhouetteConnectLicense(bool createInMemory)
            : base(createInMemory) { }

        public override string ProductName
        {
            get { return SilhouetteConnectProductName; }
        }
    }
}
