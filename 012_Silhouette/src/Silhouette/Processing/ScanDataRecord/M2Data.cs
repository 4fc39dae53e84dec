using System;
using System.IO;
using System.Xml.Serialization;
using Galtetec.Compression.SdrZip;
using Galtetec.ImageProcessing;
using JetBrains.Annotations;
using Silhouette.Processing.Utility;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// Encapsulates the individual frames that make up an M2 scan.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <br />An M2 scanner moves a handheld scanning head over a rotating tripod pillar, and in so
    /// doing is able to take images from multiple perspectives. Each of these perspectives consists
    /// of a texture view, in which regular light illuminates the object, and laser views in which
    /// lasers that are offset by angle 120 d illuminate the object.
    /// </para>
    /// <para>
    /// <br />These frames, each of which have the Silhouette designation M2, are proper subtypes of
    /// <c>Silhouette.Processing.ScanDataRecord.Frame</c>. For reasons of efficiency, however, we
    /// often want to lump all five frames together to do joint processing on the data. The
    /// <c>M2Data</c> struct provides a mechanism to do so. In particular, it contains one
    /// <c>M2Frame</c> for each of the texture, laser 1, laser 2, laser 3, and all lasers together
    /// frames of the M2 sensor.
    /// </para>
    /// </remarks>
    [PublicAPI]
    public sealed class M2Data: IDisposable
    {
        /// <summary>
        /// Gets the texture frame of the M2 scan.
        /// </summary>
        public M2Frame Texture { get; }

        /// <summary>
        /// Gets the laser 1 frame of the M2 scan.
        /// </summary>
        public M2Frame Laser1 { get; }

        /// <summary>
        /// Gets the laser 2 frame of the M2 scan.
        /// </summary>
        public M2Frame Laser2 { get; }

        /// <summary>
        /// Gets the laser 3 frame of the M2 scan.
        /// </summary>
        public M2Frame Laser3 { get; }

        /// <summary>
        /// Gets the all-laser frame of the M2 scan.
        /// </summary>
        public M2Frame Laser123 { get; }

        /// <summary>
        /// Constructs a new instance of the M2Data
        /// </summary>
        /// <param name="texture">
        /// The texture frame of the M2 scan.
        /// </param>
        /// <param name="laser1">
        /// The laser 1 frame of the M2 scan.
        /// </param>
        /// <param name="laser2">
        /// The laser 2 frame of the M2 scan.
        /// </param>
        /// <param name="laser3">
        /// The laser 3 frame of the M2 scan.
        /// </param>
        /// <param name="laser123">
        /// The all-laser frame of the M2 scan.
        /// </param>
        public M2Data(M2Frame texture,
                      M2Frame laser1,
                      M2Frame laser2,
                      M2Frame laser3,
                      M2Frame laser123)
        {
            // All five frames are required, so Dispose can call each frame without a null check.
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (laser1 == null) throw new ArgumentNullException(nameof(laser1));
            if (laser2 == null) throw new ArgumentNullException(nameof(laser2));
            if (laser3 == null) throw new ArgumentNullException(nameof(laser3));
            if (laser123 == null) throw new ArgumentNullException(nameof(laser123));

            Texture = texture;
            Laser1 = laser1;
            Laser2 = laser2;
            Laser3 = laser3;
            Laser123 = laser123;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposing this object disposes every frame, so the frames passed in must not be used
            // or disposed elsewhere afterwards.
            this.Texture.Dispose();
            this.Laser1.Dispose();
            this.Laser2.Dispose();
            this.Laser3.Dispose();
            this.Laser123.Dispose();
        }
    }
    
    /// <summary>
    /// Encapsulates a frame of scan data captured by an M2 scanner.
    /// </summary>
    [XmlRoot("Frame")]
    [PublicAPI]
    public sealed class M2Frame : Frame
    {
        /// <summary>
        /// Only needed by the XmlSerializer.
        /// </summary>
        private M2Frame()
        {
        }
        
        /// <summary>
        /// Creates a new instance of <see cref="M2Frame"/>.
        /// </summary>
        /// <param name="jpeg">
        /// The Jpeg data, returned as the value of this object's Jpeg property.
        /// </param>
        /// <param name="enhancedRed">
        /// The enhanced red data, returned as the value of this object's EnhancedRed property.
        /// </param>
        public M2Frame([CanBeNull] Stream jpeg, [CanBeNull] ByteArray enhancedRed)
        {
            // The frame takes ownership of both streams and disposes them in Dispose(bool). Either
            // one may be null.
            this.Jpeg = jpeg;
            this.EnhancedRed = enhancedRed;
        }

        /// <inheritdoc cref="Frame.Jpeg"/>
        [XmlIgnore]
        public new Stream Jpeg { get; }
        
        /// <summary>
        /// Gets the red channel of a red enhancement.
        /// </summary>
        /// <returns>
        /// A <see cref="ByteArray"/> containing the red channel of a red enhancement.
        /// </returns>
        [XmlIgnore]
        public new ByteArray EnhancedRed { get; }

        /// <inheritdoc cref="Frame.Dispose(bool)"/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null-conditional calls cover frames created without data and frames created
                // by the serializer.
                this.EnhancedRed?.Dispose();
                this.Jpeg?.Dispose();
            }

            // The base is disposed after these fields so that it runs its own cleanup last.
            base.Dispose(disposing);
        }
    }


    internal static class ZipFileExtensionMethods
    {

        /// <summary>
        /// Deserializes one entry of the archive as XML into TObject. The whole entry is buffered
        /// in memory first.
        /// </summary>
        public static TObject Extract<TObject>(this ZipFile zip, string filename)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                zip.Extract(filename, ms);
                // The stream must be rewound after the extract wrote to it, or Deserialize would
                // start reading at the end.
                ms.Seek(0, SeekOrigin.Begin);
                var xs = new XmlSerializer(typeof(TObject));
                return (TObject)xs.Deserialize(ms);    
            }
        }

        public static void AddFileStream<TObject>(this ZipFile zip, string filename, string directory, TObject value)
        {
            // The stream is not disposed here because the zip may still read it after this method
            // returns.
            var ms = new MemoryStream();
            var xs = new XmlSerializer(typeof(TObject));
            xs.Serialize(ms, value);
            // The stream is rewound so that the zip reads the XML from its first byte.
            ms.Seek(0, SeekOrigin.Begin);
            zip.AddFileStream(filename, directory, ms);
        }
    }
}
