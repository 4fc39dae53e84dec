using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Silhouette.Processing.Camera;

namespace Silhouette.Api.StructureFromMotion.AzureSurfaceModellingAPI
{
    /// <summary>
    /// HTTP calls to the surface modelling service, which needs a token from GetToken. Connection
    /// failures surface as ApiCallException. CallFeatureMatching needs the fiducial diameter and
    /// file plus one feature database per image, which come from the extraction step. So matching
    /// can only run after every image in the set has been extracted. modellingOverrides is optional
    /// and null means the server defaults are used. Passing true to GetToken tries the pending
    /// certificate before the current one, which allows a new certificate to be tested before it
    /// replaces the old one.
    /// </summary>
    public interface ISfmApiCaller
    {
        /// <summary>
        /// Performs HTTP POST request using an instance of <see cref="HttpClient"/> to the /featureextraction endpoint
        /// of the surface modelling server
        /// </summary>
        /// <param name="clientId">The client's unique Id.</param>
        /// <param name="imageSetId">The id of the image set being processed.</param>
        /// <param name="imageIndex">Index of the image that will be sent within the image set.</param>
        /// <param name="imageContent">Content of the bitmap image.</param>
        /// <param name="modellingOverrides">Overrides model parameters for testing/troubleshooting.</param>
        /// <returns>
        /// An instance of <see cref="HttpResponseMessage"/>.
        /// </returns>
        /// <exception cref="ApiCallException">Failed to establish a secure connection to the SM API</exception>
        Task<HttpResponseMessage> CallFeatureExtraction(string clientId, Guid imageSetId, int imageIndex, byte[] imageContent, string modellingOverrides = null);

        /// <summary>
        /// Performs HTTP POST request using an instance of <see cref="HttpClient"/> to the /featurematching endpoint
        /// of the surface modelling server
        /// </summary>
        /// <param name="clientId">The client's unique Id.</param>
        /// <param name="imageSetId">The guid of the image set being processed.</param>
        /// <param name="fiducialDiameter">The diameter used to scale image point features.</param>
        /// <param name="fiducialFile">CSV Content of the collection of calibration points.</param>
        /// <param name="mainImageRotation">Rotation angle used to align the main image database properly.</param>
        /// <param name="databasesContent">Collection of feature databases.</param>
        /// <param name="modellingOverrides">Overrides model parameters for testing/troubleshooting.</param>
        /// <returns>
        /// An instance of <see cref="HttpResponseMessage"/>.
        /// </returns>
        /// <exception cref="ApiCallException">Failed to establish a secure connection to the SM API</exception>
        Task<HttpResponseMessage> CallFeatureMatching(string clientId, Guid imageSetId, decimal fiducialDiameter, byte[] fiducialFile,
            CameraParameters.RotationDegrees mainImageRotation, IEnumerable<byte[]> databasesContent, string modellingOverrides = null);

        /// <summary>
        /// Tests the Silhouette.Azure.SurfaceModelling API connection and returns a PingResult object.
        /// Successful ping requires a secure connection over https to the server.
        /// </summary>
        /// <returns>A Task that resolves to a PingResult object.</returns>
        Task<PingResult> Ping();

        /// <summary>
        /// Retrieves an access token for the surface modelling server.
        /// </summary>
        /// <returns>
        /// The access token.
        /// </returns>
        /// <exception cref="ApiCallException">Failed to establish a secure connection to the SM API</exception>
        Task<string> GetToken(bool tryPendingCertificateFirst = false);
    }
}
