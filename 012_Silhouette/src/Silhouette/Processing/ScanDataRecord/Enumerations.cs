using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Galtetec.Compression.SdrZip;
using Galtetec.ImageProcessing;
using Silhouette.Common.Util;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.ScanDataRecord.ColorCorrection;

namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// CameraSensor Sizes for Silhouette Cameras
    /// </summary>
    public static class CameraSensorSize
    {
        ///<summary>
        /// The SilhouetteStar3MP frame size
        /// </summary>
        public static readonly Size SilhouetteStar3MP = new Size(2048, 1536);

        /// <summary>
        /// The SilhouetteStar5MP frame size
        /// </summary>
        public static readonly Size SilhouetteStar5MP = new Size(2560, 1920);

        /// <summary>
        /// The SilhouetteStarM2 frame size
        /// </summary>
        public static readonly Size SilhouetteStarM2 = new Size(2592, 1944);
    }

    /// <summary>
    /// A class containing information about the scanner camera. 
    /// </summary>
    public sealed class ScannerInfo
    {      
        /// <summary>
        /// Serial number of the camera
        /// </summary>
        public string cameraSerialNumber;

        /// <summary>
        /// number corresponding to the GaltetecCameraModel
        /// </summary>
        public int cameraModelNumber;

        /// <summary>
        /// Silhouette camera firmware revision number
        /// </summary>
        public int cameraRevisionNumber;

        /// <summary> 
        /// version of the Silhouette camera sensor
        /// </summary>
        public int cameraSensorVersion;

        /// <summary>
        /// version of the Silhouette camera firmware
        /// </summary>
        public int cameraFpgaVersion;

        /// <summary>
        /// version of the Silhouette camera API
        /// </summary>
        public int cameraApiVersion;

        /// <summary>
        /// driver version of the Silhouette camera
        /// </summary>
        public int cameraDriverVersion;

        /// <summary>
        /// Driver version of the Silhouette camera. Up to four digits can be represented
        /// </summary>
        public string cameraDriverVersion_MajorMinorBuild;
        
        /// <summary>
        /// For serialisation.
        /// </summary>
        public ScannerInfo()
        {

        }

        /// <summary>
        /// Version fields not supplied are set to -1.
        /// </summary>
        public ScannerInfo(int cameraModelNumber, int cameraRevisionNumber, string cameraSerialNumber) :
            this(-1, -1, -1, -1, cameraModelNumber, cameraRevisionNumber, cameraSerialNumber)
        {
           
        }

        public ScannerInfo(int cameraModelNumber, int cameraRevisionNumber, string cameraSerialNumber, string cameraDriverVersion_MajorMinorBuild) :
            this(-1, -1, -1, -1, cameraModelNumber, cameraRevisionNumber, cameraSerialNumber, cameraDriverVersion_MajorMinorBuild)
        {

        }

        /// <summary>
        /// The chained constructor already assigns every field; the repeated assignments leave the
        /// same values.
        /// </summary>
        public ScannerInfo(int API, int Driver, int FPGA, int Sensor, int cameraModelNumber, int cameraRevisionNumber, string cameraSerialNumber) :
            this(API, Driver, FPGA, Sensor, cameraModelNumber, cameraRevisionNumber, cameraSerialNumber, String.Empty)
        {
            this.cameraApiVersion = API;
            this.cameraDriverVersion = Driver;
            this.cameraFpgaVersion = FPGA;
            this.cameraSensorVersion = Sensor;
            this.cameraModelNumber = cameraModelNumber;
            this.cameraRevisionNumber = cameraRevisionNumber;
            this.cameraSerialNumber = cameraSerialNumber;
        }

        public ScannerInfo(int API, int Driver, int FPGA, int Sensor, int cameraModelNumber, int cameraRevisionNumber, string cameraSerialNumber, string cameraDriverVersion_MajorMinorBuild)
        {
            this.cameraApiVersion = API;
            this.cameraDriverVersion = Driver;
            this.cameraFpgaVersion = FPGA;
            this.cameraSensorVersion = Sensor;
            this.cameraModelNumber = cameraModelNumber;
            this.cameraRevisionNumber = cameraRevisionNumber;
            this.cameraSerialNumber = cameraSerialNumber;
            this.cameraDriverVersion_MajorMinorBuild = cameraDriverVersion_MajorMinorBuild;
        }

        /// <summary>
        /// version of the Silhouette camera API
        /// </summary>
        public string CameraAPI
        {
            get
            {
                return cameraApiVersion.ToString();
            }
        }

        /// <summary>
        /// driver version of the Silhouette camera
        /// </summary>
        public string CameraDriver
        {
            get
            {
                return cameraDriverVersion.ToString();
            }
        }

        /// <summary>
        /// version of the Silhouette camera firmware
        /// </summary>
        public string CameraFPGA
        {
            get
            {
                // Packed version: bits 12 to 15 major, 8 to 11 minor, 0 to 7 build; 0x1203 gives
                // 1.2.3.
                return String.Format("{0}.{1}.{2}",
                    (cameraFpgaVersion & 0xF000) >> 12,
                    (cameraFpgaVersion & 0xF00) >> 8,
                    (cameraFpgaVersion & 0xFF));
            }
        }

        /// <summary>
        /// version of the Silhouette camera sensor
        /// </summary>
        public string CameraSensor
        {
            get
            {
                return cameraSensorVersion.ToString();
            }
        }

        public CameraModel CameraModel
        {
            // Unknown numbers cast without error to an undefined CameraModel value.
            get { return (CameraModel) cameraModelNumber; }
        }

        /// <summary>
        /// returns the Galtetec Camera Model
        /// </summary>
        public string CameraModelString
        {
            get
            {
                return CameraModelToString((CameraModel) cameraModelNumber);
            }
        }

        /// <summary>
        /// Silhouette camera model and revision number
        /// </summary>
        public string CameraModelNumber //that denotes the build of the scanner.
        {
            get
            {
                // The revision is zero-padded to two digits, so model 3 revision 5 gives 3.05.
                return String.Format("{0}.{1:D2}", cameraModelNumber, cameraRevisionNumber);
            }
        }

        public string CameraSerialNumber
        {
            get
            {
                return cameraSerialNumber;
            }
        }

        #region Class Utilities

        public static string CameraModelToString(CameraModel model)
        {
            switch (model)
            {
                case CameraModel.SilhouetteStar3MP:
                    return Resources.GaltetecStarCamera3MPMarketingName;

                case CameraModel.SilhouetteStar5MP:
                    return Resources.GaltetecStarCamera5MPMarketingName;

                case CameraModel.SilhouetteStarM2:
                    return Resources.GaltetecStarCameraM2MarketingName;

                default:
                    // Any model not listed, including undefined numbers, maps to the unknown name.
                    return Resources.GaltetecCameraUnknownMarketingName;

            }
        }
                
        #endregion
    }

    /// <summary>
    /// Scan Drawing options
    /// </summary>
    public class SdrDrawOption
    {
        /// <summary>
        /// Scan Width
        /// </summary>
        public int Width
        {
            get;
            set;
        }

        /// <summary>
        /// Scan Height
        /// </summary>
        public int Height
        {
            get;
            set;
        }
        /// <summary>
        /// Show lasers or not.
        /// </summary>
        public bool Laser
        {
            get;set;
        }
        /// <summary>
        /// Show laser detection or not.
        /// </summary>
        public bool LaserDetection
        {
            get;set;
        }

    }
}
