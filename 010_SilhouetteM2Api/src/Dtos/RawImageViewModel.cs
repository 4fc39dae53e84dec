using System;
using Silhouette.Common.Util;

namespace Silhouette.M2.Api.Dtos
{
    /// <summary>
    /// Contains 'client-side' settings to be stored with an Image Capture including image information
    /// </summary>
    public class RawImageViewModel : ImageCaptureViewModel
    {
        public string Serial { get; set; }

        /// <summary>
        /// Used so that the client that posted captured an image does not receive events about it
        /// </summary>
        public string BrowserConnectionId { get; set; }

        public long Version { get; set; }

        public RawImageViewModel()
        { }

        /// <summary>
        /// Outlines, Rulers, Dirty and BrowserConnectionId are not set here. They keep their
        /// defaults: null, null, false and null.
        /// </summary>
        public RawImageViewModel(Guid id, Guid? patientFk, Guid staffUserFk, string serial, DateTime dateCaptured,
            bool allowTracing, bool hasLaserDetection, string description, long version, int width, int height, ImageType imageType)
        {
            Id = id;
            PatientId = patientFk; //may not be set
            StaffUserId = staffUserFk; //may not be set
            Serial = serial;
            Date = dateCaptured;
            AllowTracing = allowTracing;
            HasLaserDetection = hasLaserDetection;
            Description = description;
            Version = version;
            Height = height;
            Width = width;
            ImageType = imageType;
        }
    }
}
