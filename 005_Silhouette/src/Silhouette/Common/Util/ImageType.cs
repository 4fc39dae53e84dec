namespace Silhouette.Common.Util
{
    /// <summary>
    /// Represents all the types of images that are captured/derived from Silhouette.
    /// </summary>
    public enum ImageType
    {
        /// <summary>
        /// A snapshot of the connection sequence images pulled from the iDevice.
        /// This is the wrapped and encrypted image file.
        /// </summary>
        Sdr,

        /// <summary>
        /// The result of scaling down and compressing the raw sequence image.
        /// Known as images stored on the connect in the held assessment folder, or measuring folder.
        /// </summary>
        Lite,
        /// <summary>
        /// Members up to Device2D are numbered by position from Sdr = 0, so Central2D is 5 as the
        /// ScaledImage note relies on; reordering them changes these values.
        /// </summary>
        LitePlus,

        /// <summary>
        /// Bitmaps from a MAC camera (used for calibrations) or stored traditionally on the archivers. (/patients/3053/1/2/_session01_measure_corrected.bmp)
        /// </summary>
        Image,

        /// <summary>
        /// Derived/snapshotted image from Central's 3D plot view.
        /// </summary>
        Central3D,

        /// <summary>
        /// The result of applying the final overlay + production which is used in a 2D rasterized form in reports.
        /// </summary>
        Central2D,

        /// <summary>
        /// Derived/snapshotted image from Connect's 3D plot view.
        /// </summary>
        Device3D,

        /// <summary>
        /// The equivalent of Central2D that exists on Connect. Derived/snapshotted image from Connect's WYSIWYG.
        /// </summary>
        Device2D,

        // Other names the callers use for these types.
        Star = Sdr,
        SilhouetteRecord = Sdr,
        Structure = Lite,
        TrueDepth = LitePlus,
        Jpeg = Image,

        /// <summary>The "Scaled Image" format the database holds as 5.</summary>
        ScaledImage = Central2D,

        Mobile3D = Device3D,
        Mobile2D = Device2D,

        // Types the callers use that have no value above.
        Anonymised = 8,
        StructureForMotionMobile,
        StructureForMotionMobileLite,
        ScaledMobileLite,
        ScaledMobileLitePlus,
        RGB,
        RGBW,
        Mobile2DW,
        IOS3d,
        SurfaceModel,
        Volumetric2D,
        Mobile2DImageAnalysis,
        Volumetric2DFidologic,
    }
}
