using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Galtetec.Compression.SdrZip;
using Silhouette.Common.FileOpsUtils;

namespace Silhouette.Processing.ScanDataRecord
{    
    /// <summary>
    /// Facade over static/dynamic methods of ScanDataRecord
    /// </summary>
    public class SdrFacade
    {
        /// <summary>
        /// Each marker must differ from the others and be rejected by ZipFile.IsFileMarkerInvalid,
        /// or a file could be read as the wrong type.
        /// </summary>
        private const uint LiteFileMarker = 1358418735u;
        private const uint ImageFileMarker = 1375195951u;
        private const uint StructureFromMotionFileMarker = 1391973167u;
        private const uint ScaledImageFileMarker = 1408750383u;

        /// <summary>
        /// Returns a ScanDataRecord from a sdrStream.
        /// The reader is chosen from the file format marker at the start of the stream.
        /// </summary>
        /// <param name="sdrStream"></param>
        /// <returns></returns>
        public static IScanDataRecord GetSdr(Stream sdrStream)
        {
            if (sdrStream == null)
                throw new ArgumentNullException("sdrStream");

            // The marker is read without moving the stream, so every reader starts at the marker
            // itself.
            var fileFormat = GetSdrFileFormat(sdrStream);

            switch (fileFormat)
            {
                case SdrFileFormat.Lite:
                    return ScanDataRecordLite.GetSdr(sdrStream);

                case SdrFileFormat.Star:
                    return SDR.FromStream(sdrStream);          

                case SdrFileFormat.Image:
                    return ScanDataRecordImage.FromStream(sdrStream);          

                case SdrFileFormat.StructureFromMotion:
                    return ScanDataRecordStructureFromMotion.FromStream(sdrStream);

                case SdrFileFormat.ScaledImage:
                    return ScanDataRecordScaledImage.FromStream(sdrStream);
                    
                default:

                    throw new ApplicationException("Stream does not contain a valid sdr file");

            }
           

        }

        /// <summary>
        /// Reads the file marker at the current stream position to determine the sdr file format.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="leaveStreamPositionUnchanged">if true, the stream is moved back to where the marker started</param>
        /// <returns></returns>
        internal static SdrFileFormat GetSdrFileFormat(Stream stream, bool leaveStreamPositionUnchanged = true)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            try
            {
                uint marker = (uint)SharedUtilities.ReadInt(stream);
                if (leaveStreamPositionUnchanged)
                {
                    // Needs a seekable stream; the four bytes of the marker are stepped back over.
                    stream.Seek(-4L, SeekOrigin.Current);
                }

                if (marker == LiteFileMarker)
                    return SdrFileFormat.Lite;

                if (marker == ImageFileMarker)
                    return SdrFileFormat.Image;

                if (marker == StructureFromMotionFileMarker)
                    return SdrFileFormat.StructureFromMotion;

                if (marker == ScaledImageFileMarker)
                    return SdrFileFormat.ScaledImage;

                // Anything accepted as a zip marker is treated as a Star record, so this check
                // must stay after the specific markers.
                if (!ZipFile.IsFileMarkerInvalid(marker))
                    return SdrFileFormat.Star;
            }
            catch (BadReadException)
            {
            }

            // Short or unreadable streams also end up here and make GetSdr throw.
            return SdrFileFormat.Unknown;
        }
    }

    /// <summary>
    /// The SdrFileFormat enumeration defines the structure type of the binary SDR file 
    /// 
    /// Make sure there are no duplicates in this enum, otherwise two object types could
    /// match the same binary structure and frame data could be loaded into the wrong object type.
    /// </summary>
    internal enum SdrFileFormat
    {
        /// <summary>
        /// The file format could not be determined
        /// </summary>
        Unknown,

        /// <summary>
        /// ScanDataRecordLite
        /// </summary>
        Lite,

        /// <summary>
        /// SDR (Full), a.k.a, Star, 
        /// </summary>
        Star,

        /// <summary>
        /// ScanDataRecordImage
        /// </summary>
        Image,

        /// <summary>
        /// ScanDataRecordStructureFromMotion
        /// </summary>
        StructureFromMotion,

        /// <summary>
        /// ScanDataRecordScaledImage
        /// </summary>
        ScaledImage,
    }

    public static class SDRVersionExtensions
    {
        public static bool SwapRedBlueChannels(this SDRVersion version)
        {
            // all versions before V2 require swapping red and blue
            return version == SDRVersion.V1;
        }
    }
}
