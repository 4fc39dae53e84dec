using System;
using Silhouette.Api.Admin.Configuration;
using Silhouette.Processing.ImageProcessing;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Provides logic to detect fiducials from images.
    /// </summary>
    public class FiducialProcessingService : IFiducialProcessingService
    {
        private readonly IConfigurationService configurationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="FiducialProcessingService"/> class.
        /// </summary>
        /// <param name="configurationService">
        /// A <see cref="IConfigurationService"/> instance. 
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="configurationService"/> is <see langword="null"/>
        /// </exception>
        public FiducialProcessingService(IConfigurationService configurationService)
        {
            this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
        }

        /// <inheritdoc/>
        public Fiducial DetectFiducial(System.Drawing.Bitmap image, FiducialSettings settings = null)
        {
            // Explicit settings bypass configuration entirely; only a null settings argument loads
            // the configured limits.
            if (settings == null)
            {
                var configuration = this.configurationService.GetMobile2DConfiguration();
                if (!configuration.Success)
                {
                    // Without configuration no detection is attempted, and the null result is
                    // treated by callers as fiducial not detected.
                    return null;
                }
                var minLimitParameter = configuration.Result.FiducialDetectionLimitUVMin;
                var maxLimitParameter = configuration.Result.FiducialDetectionLimitUVMax;
                // The configured minimum and maximum become the relative diameter limits given to
                // the locator.
                settings = new FiducialSettings
                {
                    DiameterRelativeLimits = new Tuple<double, double>(minLimitParameter, maxLimitParameter)
                };
            }
            return Fiducial.LocateFiducial(image, settings);
        }
    }
}
