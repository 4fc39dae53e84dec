using System;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.Processing.Camera;

namespace Silhouette.Api.Image.Dtos
{
    /// <summary>
    /// DTO for recording the result of processing a managed SDR for an image.
    /// </summary>
    public class SurfaceModelImageSetCreationDto
    {
        /// <summary>
        /// The id of the image set.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The id of the fiducial used in the dimensioned images.
        /// </summary>
        public Guid FiducialTypeId { get; set; }

        /// <summary>
        /// The surface modelling version used to process this image.
        /// </summary>
        public int SurfaceModelVersion { get; set; }

        /// <summary>
        /// User has accepted these results.
        /// </summary>
        public bool AcceptedByUser { get; set; }

        /// <summary>
        /// The image rotation the capture device was reporting at the time the main image was acquired.
        /// </summary>
        public CameraParameters.RotationDegrees MainImageRotation { get; set; }

        /// <summary>
        /// Parameters that replaced the defaults during processing, kept as text.
        /// </summary>
        public string OverriddenParameters { get; set; }

        /// <summary>
        /// Processing result code. May be Success, or an error code.
        /// </summary>
        public SurfaceModellingTaskResult ProcessingResultCode { get; set; }

        /// <summary>
        /// State of SDR Image Set at time of processing.
        /// </summary>
        public SurfaceModelImageSetStatus State { get; set; }

        /// <summary>
        /// Any error log information for diagnostic purposes.
        /// </summary>
        public string ErrorLog { get; set; }
    }
}
