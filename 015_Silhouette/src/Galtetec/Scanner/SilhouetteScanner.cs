using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Scanner.Star1Cable;

namespace Galtetec.Scanner
{
    /// <summary>
    /// Base class for a Silhouette scanner.
    /// </summary>
    public abstract class SilhouetteScanner : ISilhouetteScanner
    {
        /// <summary>
        /// Dictionary to store and retrieve the current state of the cameras attached to the network. This information
        /// is used when a new camera instance may have been allocated to a network camera.
        /// </summary>
        private static readonly Dictionary<string, ISilhouetteScanner> AllTheScannersInTheWorld =
            new Dictionary<string, ISilhouetteScanner>();

        private string serialNumber;
        private string modelDescription;
        private string revision;

        /// <summary>
        /// Identity values may be null; the SerialNumber, ModelDescription and Revision getters
        /// throw until a non-null value has been set.
        /// </summary>
        internal SilhouetteScanner(string uniqueId, string modelDescription, string revision, string serialNumber, string internalCameraModelNumber, string internalCameraSerialNumber)
        {
            UniqueId = uniqueId;
            ModelDescription = modelDescription;
            Revision = revision;
            SerialNumber = serialNumber;
            InternalCameraSerialNumber = internalCameraSerialNumber;
            InternalCameraModelNumber = internalCameraModelNumber;
        }

        public abstract CameraModel Model { get; }

        /// <summary>
        /// Gets a unique identifier for this scanner.
        /// </summary>
        public string UniqueId { get; protected set; }

        /// <summary>
        /// Gets the serial number of the scanner.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if (serialNumber == null)
                {
                    throw new InvalidOperationException(
                        "Can not query the serial number of a camera which has not been connected to the PC at least once");
                }
                return serialNumber;
            }
            internal set => serialNumber = value;
        }

        public bool AllowCaptureByClickingOnScreen => true;

        /// <summary>
        /// Gets the model description of the scanner.
        /// </summary>
        public string ModelDescription
        {
            get
            {
                if (modelDescription == null)
                {
                    throw new InvalidOperationException(
                        "Can not query the model description of a camera which has not been connected to the PC at least once");
                }
                return modelDescription;
            }
            internal set => modelDescription = value;
        }

        /// <summary>
        /// Gets whether the scanner has been requested to start
        /// scanning.
        /// </summary>
        public bool Activated => true;

        /// <summary>
        /// Fired when the activated property of the scanner is changed.
        /// </summary>
        public event EventHandler ActivatedChanged;

        /// <summary>
        /// Gets the revision number of the scanner hardware.
        /// </summary>
        public string Revision
        {
            get
            {
                if (revision == null)
                {
                    throw new InvalidOperationException(
                        "Can not query the revision of a camera which has not been connected to the PC at least once");
                }

                // Star1 units that report revision "01" and have 'T' as the fourth serial
                // character are reported as revision "02". This indexes serialNumber without a
                // length check, so it relies on serial numbers having at least four characters.
                if (Model == CameraModel.SilhouetteStar3MP && revision == "01")
                {
                    //The first rolled out star 1(Revision 01 until OCT2018) had the characteristics of the revision 02
                    //so they are actually 02
                    if (serialNumber[3]=='T')
                    {
                        return "02";
                    }
                }

                // Star1 serials starting with "E16A" whose next five characters parse to a number
                // from 1 to 35 report revision "03", whatever the stored revision is. Substring
                // throws on serials shorter than nine characters, and a failed parse leaves count
                // at 0, so nothing is overridden.
                if (Model == CameraModel.SilhouetteStar3MP && serialNumber.Substring(0, 4) == "E16A")
                {
                    int count;
                    int.TryParse(serialNumber.Substring(4, 5), out count);
                    if (count >= 1 && count <= 35) return "03";
                }

                return revision;
            }
            internal set { revision = value; }
        }

        /// <summary>
        /// Combines the numeric value of the model enum with the corrected revision, for example
        /// "&lt;model number&gt;.02"; this throws whenever Revision does.
        /// </summary>
        public string ModelNo => $"{(int)Model}.{Revision}";

        public abstract Version DriverVersion { get; }

        public abstract int Priority { get; }

        public abstract bool Present { get; }

        public abstract bool Connected { get; }

        public abstract bool HasPreviewVideo { get; }

        /// <summary>
        /// Fired when the trigger button on the Camera has been pressed to request a scan.
        /// </summary>
        public event EventHandler TriggerPressed;

        /// <summary>
        /// Fired when the camera completes an image/scan
        /// </summary>
        public event EventHandler ImageCaptured;

        /// <summary>
        /// Gets whether this scanner supports the live preview
        /// function.
        /// </summary>        
        public bool EnableLivePreviewFrames { get; protected set; }
        
        public string InternalCameraSerialNumber { get; private set; }

        public string InternalCameraModelNumber { get; private set; }

        public string InternalCameraRevisionNumber => "0";

        public abstract CalibrationRecord Calibration { get; }

        public abstract void WriteCalibrationToCamera(CalibrationRecord calibration);

        public abstract bool Enabled { get; set; }

        public void Dispose()
        {
            // Dispose is implemented as Close in the subclass; there is no finalizer here, so
            // SuppressFinalize only matters for a subclass that adds one.
            Close();
            GC.SuppressFinalize(this);
        }

        public abstract void Open(Control parent, Action<Bitmap> frameAvailableCallback);

        public abstract void Close();

        public abstract SDR CaptureSDR();

        /// <summary>
        /// Allow other code in this assembly to update the Present flag where necessary.
        /// </summary>
        /// <param name="state"></param>
        internal abstract void SetPresent(bool state);

        /// <summary>
        /// Invokes the Trigger pressed event.
        /// </summary>        
        protected virtual void OnTriggerPressed()
        {
            TriggerPressed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invokes Image Captured event 
        /// </summary>
        public void OnImageCaptured()
        {
            ImageCaptured?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Tries to get a specific scanner instance.
        /// </summary>
        /// <param name="uniqueId">The ID of the scanner to query.</param>
        /// <param name="scanner">On successful return, the scanner instance or null if not found.</param>
        /// <returns>True if the scanner instance was found; false otherwise.</returns>
        public static bool TryGetScanner(string uniqueId, out ISilhouetteScanner scanner)
        {
            return AllTheScannersInTheWorld.TryGetValue(uniqueId, out scanner);
        }

        /// <summary>
        /// Adds a scanner instance to the database of cameras currently plugged into the PC.
        /// </summary>
        /// <param name="scanner">The scanner instance to add</param>
        internal static void AddScanner(ISilhouetteScanner scanner)
        {
            // Keeps the instance that was registered first; a later instance with the same
            // UniqueId does not replace it.
            if (!AllTheScannersInTheWorld.ContainsKey(scanner.UniqueId))
            {
                AllTheScannersInTheWorld.Add(scanner.UniqueId, scanner);
            }
        }

    }
}
