/*
 * Computer-bound license whose product name is "SilhouetteCentral"; its constructors pass their
 * arguments straight to SilhouetteComputerLicense, which handles the device fields and validation.
 */
namespace Silhouette.License {
    public class SilhouetteCentralLicense : SilhouetteComputerLicense
    {
        public const string SilhouetteCentralProductName = "SilhouetteCentral";

        public SilhouetteCentralLicense()
        {
        }

        public SilhouetteCentralLicense(string filename)
			: base(filename)
        {
        }

		public SilhouetteCentralLicense(bool createInMemory)
            : base(createInMemory) { }

        public override string ProductName
        {
            get { return SilhouetteCentralProductName; }
        }
    }
}
