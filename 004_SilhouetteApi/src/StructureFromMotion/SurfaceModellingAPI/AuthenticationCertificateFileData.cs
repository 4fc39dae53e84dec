/*
 * Pairs a file name with a certificate's raw bytes.
 */
namespace Silhouette.Api.StructureFromMotion.SurfaceModellingAPI
{
	public class AuthenticationCertificateFileData
    {
        public string Filename { get; set; }

        public byte[] Data { get; set; }
	}
}
