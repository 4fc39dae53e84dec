using System;

namespace Silhouette.M2.Api.Dtos
{
    /// <summary>
    /// Contains 'client-side' settings to be stored with an Image Capture
    /// </summary>
    public class ImageCaptureViewModel
    {
        public Guid Id { get; set; }

        public DateTime Date { get; set; }

        public Guid StaffUserId { get; set; }

        /// <summary>
        /// Needs to be an array or serialisation is very slow
        /// </summary>
        public IdAndPoints[] Outlines { get; set; }

        /// <summary>
        /// Needs to be an array or serialisation is very slow
        /// </summary>
        public IdAndPoints[] Rulers { get; set; }

        public bool Dirty { get; set; }

        /// <summary>
        /// Nullable because a capture can exist without a patient; RawImageViewModel notes this
        /// too.
        /// </summary>
        public Guid? PatientId { get; set; }

        public bool AllowTracing { get; set; }

        /// <summary>
        /// Used by RenewTouch
        /// </summary>
        public bool HasLaserDetection { get; set; }

        /// <summary>
        /// Captured description for SDR type images
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Width and Height are set together by the RawImageViewModel constructor.
        /// </summary>
        public int Width { get; set; }

        public int Height { get; set; }

        public Common.Util.ImageType ImageType { get; set; }
    }
}
