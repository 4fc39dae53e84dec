/*
 * Drives a 5-megapixel uEye camera scanner head: it opens the camera, keeps a live preview
 * running, and captures the laser and texture frames that become a scan data record, along with
 * calibration, focus and laser-mask tool captures. Lasers, flash LEDs, torch, supercap charging,
 * buzzer and EEPROM write-protect are switched through an I2C GPIO expander with read-modify-write
 * helpers, and the calibration record sits in the camera EEPROM as a SHA-1-checked header followed
 * by UTF-8 data. Each capture method stops the preview, reconfigures pixel clock, subsampling,
 * AOI, exposure and gain, runs its own exposure or gain search, and brings preview back in a
 * finally block. Shared fields such as currentPixelClock, triggerWatcherEnabled and
 * livePreviewEnabled carry state between these steps and coordinate them with the timer-driven
 * trigger poll and the preview message handler.
 */
using Galtetec.ImageProcessing;
using ScanDataRecord = Silhouette.Processing.ScanDataRecord;
using Silhouette.Common;
using Silhouette.Processing;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Scanner.uEye;
using Silhouette.Scanner.uEye.IDS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Galtetec.Scanner
{
    /// <summary>
    /// A scanner bound to a single uEye handle held in driver. Open has to succeed before any
    /// capture or tool method is used, because those methods rely on the open handle, on sensorSize
    /// and, in CaptureSDR, on calibrationRecord.
    /// </summary>
    internal class uEyeScanner5MP : SilhouetteScanner, IuEyeScanner
    {
        /// <summary>
        /// I2C device addresses passed to ReadI2C and WriteI2C: memoryI2cAddr reaches the EEPROM
        /// holding the calibration blob, and GPIOI2cAddr reaches the expander whose two banks drive
        /// the lasers, LEDs, torch, supercap charge, buzzer and EEPROM write-protect line.
        /// </summary>
        const int memoryI2cAddr = 0xae;
        const int GPIOI2cAddr = 0x40;

        /// <summary>
        /// The lens values, the exposure, analogGain and digitalGain values of -1, and preampGain
        /// are copied unchanged into each captured Frame by CaptureFrame. They are metadata only
        /// and are never sent to the camera.
        /// </summary>
        const double lensAperture = 1.2;
        const double lensFocalLength = 7.5;
        const double lensFocalDistance = 240;
        const int exposure = -1;
        const double analogGain = -1.0;
        const double digitalGain = -1.0;
        const double preampGain = 1.0;

        /// <summary>
        /// Colour settings that ConfigureLivePreview applies each time preview starts. Brightness
        /// and Contrast are also recorded in every Frame that CaptureFrame fills.
        /// </summary>
        private const int SaturationU = 120;
        private const int SaturationV = 120;
        private const int Brightness = 100;
        private const int Contrast = 215;

        /// <summary>
        /// Normalised red, green and blue gains passed together with previewGain to SetHardwareGain
        /// in ConfigureLivePreview.
        /// </summary>
        private const int RedGainNorm = 4;
        private const int GreenGainNorm = 0;
        private const int BlueGainNorm = 28;

        /// <summary>
        /// Only written to the log by ConfigureLivePreview, next to the automatic IR colour
        /// correction it enables.
        /// </summary>
        private const int IRCorrection = 4;

        /// <summary>
        /// TextureGamma is multiplied by 100 before every SetGamma call that uses it, so 1.6
        /// becomes 160. It applies to preview and to the texture part of CaptureSDR.
        /// </summary>
        const double LaserGamma = 1.0f;
        const double TextureGamma = 1.6;

        const int AETextureAOIFactor = 4;
        private const int AETextureDecimationFactor = 2; // for poisson disambiguation effectiveness low decimation speeds this up significantly
        /// <summary>
        /// Target mean intensity for GetTextureFrameAE_Manual. It is on the 0 to 255 scale,
        /// averaged over r, g and b across the test frame, and is reached by scaling the master
        /// gain.
        /// </summary>
        const double AETextureTargetAvgIntensity = 110.0;
        /// <summary>
        /// Pixel clock in MHz that GetTextureFrameAE_Manual sets for its test frames. The method
        /// puts currentPixelClock back before it returns.
        /// </summary>
        const int AE_texture_clock = 12; // lower the pixel clock for a grayscale image for easier computation

        const int AELaserAOIFactor = 4;
        private const int AELaserDecimationFactor = 2; // for poisson disambiguation effectiveness low decimation speeds this up significantly
        /// <summary>
        /// Each multiplier scales basePixelClock and the result is floored. For a base of 20 MHz:
        /// preview runs at 36 MHz, single-laser frames at 60, the all-laser frame and the laser
        /// zoom frames at 40, and the full texture frame at 30.
        /// </summary>
        const double ae_pixel_clock_multiplier = 1.8;

        const double laser123_pixel_clock_multiplier = 2;
        const double laser_disambiguation_pixel_clock_multiplier = 3;
        const double laser_zoom_pixel_clock_multiplier = 2;

        const double texture_zoom_pixel_clock_multiplier = 2;
        const double texture_pixel_clock_multiplier = 1.5;

        /// <summary>
        /// previewGain starts at PreviewGainInitial. PreviewExposureBoost doubles the mains-derived
        /// exposure for preview, so 10 ms becomes 20 ms.
        /// </summary>
        const int PreviewGainInitial = 50;
        const int PreviewExposureBoost = 2;

        const int AE_laser_clock = 12;  // lower the pixel clock for higher AE laser gains to 30 fps 
        /// <summary>
        /// Parameters for GetLaserFrameAE. The 90th-percentile column maximum of the red channel is
        /// driven toward AE_laser_targetRedMax and accepted from AE_laser_threshold upward. Gain
        /// may rise at most AE_laser_maxGainIncFactor times per step and gets a final
        /// AE_laser_boostFactor boost. AE_laser_exposure is the fixed exposure held during the
        /// search.
        /// </summary>
        const double AE_laser_max_percentile = 0.9;
        const double AE_laser_exposure = 3.0;
        const double AE_laser_boostFactor = 1.2;
        const double AE_laser_targetRedMax = 250;
        const int AE_laser_threshold = 200;
        const int AE_laser_maxGainIncFactor = 4;

        /// <summary>
        /// Edge enhancement levels: 2 for preview and for texture captures, 0 for laser frames and
        /// for the focus tool.
        /// </summary>
        const int preview_EdgeEnhancement = 2;
        const int texture_EdgeEnhancement = 2;
        const int laser_EdgeEnhancement = 0;

        /// <summary>
        /// Number of driver buffers in the live-preview ring sequence that StartLivePreview builds
        /// and StopLivePreview frees.
        /// </summary>
        const int LIVE_PREVIEW_IMAGE_COUNT = 5;

        // analogous to gamma correction non-linear (color correction) mapping
        const int nFactor = 0;

        static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(uEyeScanner5MP));

        /// <summary>
        /// Backing field for Enabled. Timer_Tick also reads it directly to decide whether to poll
        /// the trigger while live preview frames are on.
        /// </summary>
        private bool enabled = true;

        /// <summary>
        /// Attempt limit for CaptureFrame(string). CaptureSDR sets it before each group of
        /// captures. CaptureFrame checks the limit after every attempt, including a successful one,
        /// so it must be at least 1 before that method runs.
        /// </summary>
        int maxFrameCaptureRetries = -1;

        /// <summary>
        /// Set only while Close runs, so that CheckResult hands ignoreErrors=true to the driver
        /// during shutdown, then cleared in Close's finally.
        /// </summary>
        bool ignoreErrors;

        // used for focus
  
        IS_RECT focusCaptureAoi = new IS_RECT
        {
            Width = 512,
            Height = 512
        };
        /// <summary>
        /// Focus-tool geometry is a centred capture AOI (focusCaptureAoi, 512x512) with a roiWidth
        /// x roiHeight analysis region in its middle. SetUpFocusTool fills in the offsets, n_pixels
        /// and the two taper windows, and CaptureFocusToolData reads them.
        /// </summary>
        int roiHeight = 256;
        int roiWidth = 256;
        int xOffsetRoi, yOffsetRoi;
        int n_pixels = 0;
        double[] horizontal_window = new double[0];
        double[] vertical_window = new double[0];

        /// <summary>
        /// Pixel clock, exposure and master gain read back by SetUpLaserMaskTool and SetUpFocusTool
        /// before they reconfigure the camera.
        /// </summary>
        double savedExposure = Double.NaN;
        int savedGain = 0;

        bool calibratingScanner;
        /// <summary>
        /// currentPixelClock is the value last sent to SetPixelClock. It is written into each
        /// Frame, and the capture code compares against it to skip redundant clock changes.
        /// basePixelClock is the value the multipliers scale, and CaptureSDR resets it from
        /// defaultBasePixelClock on every call.
        /// </summary>
        UInt32 currentPixelClock; // MHz 
        UInt32 basePixelClock; // MHz the basePixelClock is modified for 2.0MP camera (*1.5) and 5.0MP camera (0.75)
        UInt32 savedPixelClock;
        readonly UInt32 defaultBasePixelClock; // MHz

        /// <summary>
        /// Chooses between camera automatic hot-pixel correction and no correction when Open runs.
        /// </summary>
        bool correctHotPixels;

        /// <summary>
        /// Receives RemoveMisbehavingScanner when Open fails, or when CaptureSDR cannot get back to
        /// preview even after reopening the camera.
        /// </summary>
        uEyeScannerMonitor monitor;
        uEye driver = new uEye();

        /// <summary>
        /// Receives previewBitmap from DrawLivePreview for each preview frame. Close sets it to
        /// null, which is why Reopen saves it first.
        /// </summary>
        Action<Bitmap> frameAvailableCallback;

        /// <summary>
        /// Half-sensor-size bitmap created in Open and refilled for every preview frame, so the
        /// callback receives the same instance each time.
        /// </summary>
        Bitmap previewBitmap;

        /// <summary>
        /// While false, the timer does not poll the trigger. Capture and tool methods clear it
        /// while they own the camera and set it again in their finally blocks, or when the tool
        /// stops.
        /// </summary>
        bool triggerWatcherEnabled = false;

        /// <summary>
        /// livePreviewEnabled stops StartLivePreview from configuring twice and stops
        /// DrawLivePreview from running while preview is off. DrawLivePreview also clears it for
        /// the length of one draw to block reentry. isDrawingLivePreview is the second reentry
        /// guard.
        /// </summary>
        bool livePreviewEnabled;
        /// <summary>
        /// previewExposure is read back from the driver in ConfigureLivePreview. previewGain is
        /// refreshed from the master gain at the start of CaptureSDR. The focus tool and the end of
        /// CaptureCalibrationSDR both apply these two values again.
        /// </summary>
        double previewExposure = Double.NaN;
        int previewGain = PreviewGainInitial;

        /// <summary>
        /// Results of the AE routines: GetLaserFrameAE fills laserExposure and laserGain, and the
        /// texture AE routines fill textureExposure and textureGain. CaptureSDR then applies them
        /// when it captures its frames.
        /// </summary>
        double laserExposure = Double.NaN;
        int laserGain = 0;
        double textureExposure = Double.NaN;
        int textureGain = 0;

        /// <summary>
        /// Frame size used by CaptureLaserMaskToolData; it does not depend on sensorSize.
        /// </summary>
        int laserMaskCaptureWidth = 512;
        int laserMaskCaptureHeight = 384;

        /// <summary>
        /// timer drives Timer_Tick. Every tick can poll the trigger, and with live preview frames
        /// on, every fourth tick also triggers a preview frame; timerCounter counts those ticks.
        /// </summary>
        System.Windows.Forms.Timer timer;
        int timerCounter;
        LivePreviewMessageWindow livePreviewMessageWindow;
        bool isDrawingLivePreview;
        /// <summary>
        /// Last sampled trigger state. Starting at true means a trigger already held down at
        /// start-up is not reported until it is released and pressed again.
        /// </summary>
        bool triggerPreviousState;

        bool present = false;

        /// <summary>
        /// Mains frequency taken from settings. A value of 50 selects a 10 ms texture exposure and
        /// any other value selects 8.333 ms; these are half the mains period at 50 Hz and at 60 Hz.
        /// </summary>
        int powerFrequency;

        /// <summary>
        ///   Receptacle for UEYE image data.
        /// </summary>
        private class UEYEIMAGE
        {
            /// <summary>
            /// Driver-allocated image memory. pMemory and MemID are filled by AllocImageMem, and
            /// both are needed for SetImageMem, CopyImageMem and FreeImageMem.
            /// FreeImageMem(UEYEIMAGE) sets them back to zero afterwards.
            /// </summary>
            public IntPtr pMemory;    // contains the buffer pointer
            public int MemID;       // contains the buffer ID

            public UEYEIMAGE()
            {
                pMemory = IntPtr.Zero;
                MemID = 0;
            }
        }

        /// <summary>
        /// Record objects created once by InitializeLivePreview. StartLivePreview allocates fresh
        /// driver memory into them each time it runs, and StopLivePreview frees it.
        /// </summary>
        UEYEIMAGE[] livePreviewImages;

        /// <summary>
        /// Calibration read from the EEPROM by LoadCalibration during Open, or null if the read
        /// failed. CaptureSDR uses it for the laser intersection point, the lens mapping and the
        /// scanner info.
        /// </summary>
        Silhouette.Processing.Calibration.CalibrationRecord_Star calibrationRecord;

        /// <summary>
        /// Hidden control whose window handle StartLivePreview registers with EnableMessage. The
        /// driver posts frame messages to it, and WndProc turns them into DrawLivePreview calls on
        /// the thread that created the handle.
        /// </summary>
        private class LivePreviewMessageWindow : Control
        {
            private uEyeScanner5MP scanner;

            public LivePreviewMessageWindow(uEyeScanner5MP scanner)
            {
                this.scanner = scanner;
            }

            protected override void WndProc(ref Message m)
            {
                var code = m.Msg;

                // Window message number the driver posts for events. WParam then carries the event
                // code, which HandleUeyeMessage compares with 0 for a new frame.
                const int IS_FRAME = 0x500;

                if (code == IS_FRAME)
                {
                    HandleUeyeMessage((int)m.WParam, (int)m.LParam);
                }

                // Every message, including the frame message, is still passed to the base Control
                // so normal window handling continues.
                base.WndProc(ref m);
            }

            protected void HandleUeyeMessage(int wParam, int lParam)
            {
                const int IS_FRAME = 0;

                switch (wParam)
                {
                    case IS_FRAME:
                        // Skipped while a draw is already in progress, so queued frame messages do
                        // not nest DrawLivePreview calls.
                        if (!scanner.isDrawingLivePreview)
                            scanner.DrawLivePreview();

                        break;
                }
            }
        }

        /// <summary>
        /// Full sensor size from GetSensorSize, set in Open. Preview buffers, capture frame sizes
        /// and most AOIs are derived from it, so Open has to run before preview or capture.
        /// </summary>
        System.Drawing.Size sensorSize; // this is the full sensor size;

        private bool EEPROMWriteProtect
        {
            get
            {
                // Bit 4 (0x10) of GPIO bank 1 is the write-protect line. The getter masks that bit
                // and compares it with 16, so it is true only while the bit is set.
                return (GetGPIO_Bank1(1 << 4) == 16);
            }

            set
            {
                SetGPIO_Bank1(value, 1 << 4);
            }
        }

        /// <summary>
        /// Raw driver handle, exposed through IuEyeScanner.
        /// </summary>
        public int Handle => driver.Handle;

        public override ScanDataRecord.CameraModel Model => ScanDataRecord.CameraModel.SilhouetteStar5MP;

        public override bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // Only an actual change does anything, and the hardware is touched only while the
                // camera is open. Otherwise the new value takes effect when ConfigureLivePreview
                // next sets the lasers from Enabled.
                if (enabled != value)
                {
                    enabled = value;

                    if (this.driver.IsOpen())
                    {
                        if (!enabled)
                        {
                            // Disabling turns off all three lasers, supercap charging and both
                            // flash LEDs. Enabling turns all of them back on, which is the state
                            // Open sets up for live preview.
                            this.Lasers = 0;
                            IlluminationCharge = false;
                            IlluminationLeftEnable = false;
                            IlluminationRightEnable = false;
                        }
                        else
                        {
                            this.Lasers = (byte)(Laser1 | Laser2 | Laser3);
                            IlluminationCharge = true;
                            IlluminationLeftEnable = true;
                            IlluminationRightEnable = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads and parses the calibration record stored in the camera EEPROM. If the camera is
        /// not open, it is opened just for this read and closed again in finally, so a caller's
        /// closed camera stays closed.
        /// </summary>
        public override CalibrationRecord Calibration
        {
            get
            {
                var openedHere = false;

                try
                {
                    if (!Connected)
                    {
                        driver.InitialiseCamera(UniqueId);
                        openedHere = true;
                    }

                    // The header is read and checksum-verified first, because its HeaderLength and
                    // DataLength decide how many EEPROM bytes are read next.
                    var header = GetCameraCalibrationHeader();

                    if (header.Version == 1)
                    {
                        // For version 1 the header checksum length is added to HeaderLength before
                        // the data offset is used. For example, a stored 40 becomes 60 with a
                        // 20-byte SHA-1 checksum.
                        header.HeaderLength += (short)header.HeaderChecksum.Length;
                    }

                    var totalLength = header.HeaderLength + header.DataLength;
                    // Reads header and data together from address 0, then checks the SHA-1 of the
                    // data section against the header's DataChecksum. A mismatch throws
                    // ApplicationException before anything is parsed.
                    var data = ReadConfigurationData(totalLength);
                    VerifyChecksum(data, header.HeaderLength, header.DataLength, header.DataChecksum);

                    // The data section is UTF-8 text. Only version 2 is deserialized; any other
                    // version throws NotSupportedException after the checksum has passed.
                    var serialized = Encoding.UTF8.GetString(data, header.HeaderLength, header.DataLength);

                    CalibrationRecord record;

                    switch (header.Version)
                    {
                        case 1:
                            throw new NotSupportedException();
                        case 2:
                            record = CalibrationRecord.Deserialize(serialized);
                            break;
                        default:
                            throw new NotSupportedException();
                    }

                    return record;
                }
                finally
                {
                    if (openedHere)
                    {
                        driver.ExitCamera();
                    }
                }
            }
        }

        /// <summary>
        /// Writes calibration to the EEPROM as a version 2 header followed by the serialized data.
        /// The header is marshalled twice: the first time without a header checksum so the checksum
        /// can be computed over the marshalled bytes, the second time with it filled in.
        /// </summary>
        public override void WriteCalibrationToCamera(CalibrationRecord calibration)
        {
            var data = calibration.Serialize();

            var header = new CameraCalibrationHeaderStruct();
            header.Version = 2;
            header.DataChecksum = CalculateChecksum(data, 0, data.Length);
            header.DataLength = data.Length;
            // HeaderLength is the marshalled size of the header struct, so the data section starts
            // right after it in the buffer.
            header.HeaderLength = (short)Marshal.SizeOf(typeof(CameraCalibrationHeaderStruct));

            var buffer = new byte[header.HeaderLength + header.DataLength];
            MarshalToBuffer(buffer, 0, header);
            // The header checksum covers the first HeaderLength minus 20 bytes of the marshalled
            // header, 20 being the SHA-1 length of DataChecksum.
            header.HeaderChecksum = CalculateChecksum(buffer, 0, header.HeaderLength - header.DataChecksum.Length);
            MarshalToBuffer(buffer, 0, header);
            MarshalToBuffer(buffer, header.HeaderLength, data);

            // WriteConfigurationData writes from EEPROM address 0 and reads the whole buffer back
            // to verify it before returning.
            WriteConfigurationData(buffer);
        }

        /// <summary>
        /// Captures one laserMaskCaptureWidth x laserMaskCaptureHeight frame with the settings from
        /// SetUpLaserMaskTool. laser3left and laser3right receive the brightest red value in the
        /// leftmost and rightmost columns over the middle half of the rows; the other four outputs
        /// stay 0. Returns true when FreezeVideo did not report success, and sets frame only on
        /// success.
        /// </summary>
        public bool CaptureLaserMaskToolData(out int laser1top, out int laser1bottom, out int laser2top, out int laser2bottom, out int laser3left, out int laser3right, out Image frame)
        {
            laser1top = laser1bottom = laser2top = laser2bottom = laser3left = laser3right = 0;

            uEye.Error result;

            try
            {
                frame = null;

                var laserMaskCaptureImage = new ScanDataRecord.Frame(laserMaskCaptureWidth, laserMaskCaptureHeight);

                var imageID = 0;
                // The frame's own buffer is registered as driver image memory and made active, so
                // the capture lands directly in laserMaskCaptureImage. FreeImageMem releases the
                // registration afterwards.
                CheckResult(driver.SetAllocatedImageMem(laserMaskCaptureImage.Image.Width, laserMaskCaptureImage.Image.Height, 24, laserMaskCaptureImage.Image.Buffer, ref imageID));
                CheckResult(driver.SetImageMem(laserMaskCaptureImage.Image.Buffer, imageID));

                result = driver.FreezeVideo(1);
                CheckResult(result);

                if (result == uEye.Error.IS_SUCCESS)
                {
                    var im = laserMaskCaptureImage.Image.Copy();

                    {
                        int x = 0;

                        // Scans rows from Height/4 up to but not including 3*Height/4. For a
                        // height of 384 that is rows 96 through 287.
                        for (var y = (laserMaskCaptureImage.Image.Height / 4); y < (3 * laserMaskCaptureImage.Image.Height / 4); y++)
                        {
                            laser3left = Math.Max(laser3left, im[y, x].r);
                        }
                    }

                    {
                        int x = laserMaskCaptureImage.Image.Width - 1;

                        for (var y = (laserMaskCaptureImage.Image.Height / 4); y < (3 * laserMaskCaptureImage.Image.Height / 4); y++)
                        {
                            laser3right = Math.Max(laser3right, im[y, x].r);
                        }
                    }

                    // The bitmap is built from the captured frame itself, not from the copy im
                    // that the column scan used.
                    frame = laserMaskCaptureImage.Image.ToBitmap();
                }
                CheckResult(driver.FreeImageMem(laserMaskCaptureImage.Image.Buffer, imageID));
            }
            finally
            {
                // Trigger polling resumes even when the capture throws.
                triggerWatcherEnabled = true;
            }
            return (result != uEye.Error.IS_SUCCESS);
        }

        /// <summary>
        /// Ends the laser-mask tool. StartLivePreview reconfigures pixel clock, exposure and gain
        /// for preview because SetUpLaserMaskTool stopped it, and the torch is turned back on.
        /// </summary>
        public void StopLaserMaskTool()
        {
            triggerWatcherEnabled = true;
            StartLivePreview();
            IlluminationTorch = true;
        }

        /// <summary>
        /// Prepares the camera for CaptureLaserMaskToolData. It stops preview and trigger polling,
        /// saves the current pixel clock, exposure and master gain, switches to DIB capture in
        /// RGB24 and disables automatic sensor gain and shutter. It then fixes pixel clock 16,
        /// exposure 10 and gain 40, with all three lasers on and the torch off.
        /// </summary>
        public void SetUpLaserMaskTool()
        {
            StopLivePreview();

            triggerWatcherEnabled = false;

            savedExposure = Double.NaN;
            savedGain = 0;

            driver.GetPixelClock(ref savedPixelClock);
            driver.GetExposure(ref savedExposure);
            savedGain = (int)driver.SetHardwareGain((int)uEye.GetGains.IS_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);

            SetupImageCapture();

            uEye.Error err;
            IS_RECT aoi = new IS_RECT();
            err = driver.GetAOI(ref aoi);

            double f = 0;
            double dummy = double.NaN;
            // Passing 0 disables the combined automatic sensor gain and shutter, so the fixed
            // exposure and gain set next stay in effect.
            err = driver.SetAutoParameter((int)uEye.AutoParamCmd.IS_SET_ENABLE_AUTO_SENSOR_GAIN_SHUTTER, ref f, ref dummy);

            int gain = 40;
            double exposure = 10.0;

            // live preview settings
            double actualExposure = double.NaN;

            err = driver.SetPixelClock(16);
            CheckResult(err);

            int restoreGain = 0;
            driver.SetExposure(exposure);
            driver.GetExposure(ref actualExposure);
            driver.SetHardwareGain(gain, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);
            restoreGain = (int)driver.SetHardwareGain((int)uEye.GetGains.IS_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);

            // All three lasers on and the torch off, so the mask tool sees only laser light.
            Lasers = (byte)(Laser1 | Laser2 | Laser3);
            IlluminationTorch = false;
        }

        public bool IsTriggerPressed
        {
            get
            {
                // The external-trigger input read returns 0 while the trigger is pressed, so 0
                // maps to true.
                var ret = (int)driver.SetExternalTrigger((int)uEye.ExtTrigger.IS_GET_EXTERNALTRIGGER);
                return ret == 0;
            }
        }

        public override int Priority => 10;

        public override bool Present => present;

        public override bool Connected => driver.IsOpen();

        public override Version DriverVersion => driver.Version;

        public override bool HasPreviewVideo => true;

        /// <summary>
        /// Only stores settings and creates the timer; the camera is not touched until Open. The
        /// timer starts here only when live preview is off, because with live preview on
        /// StartLivePreview enables it.
        /// </summary>
        internal uEyeScanner5MP(uEyeScannerMonitor monitor, string uniqueId,
            string model, string revision, string serialNumber,
            IScannerSettings settings, string internalCameraModelNumber, string internalCameraSerialNumber)
            : base(uniqueId, model, revision, serialNumber,
                  internalCameraModelNumber, internalCameraSerialNumber)
        {
            this.monitor = monitor;

            this.timer = new UiTimer(20);
            this.timer.Tick += new EventHandler(Timer_Tick);

            if (!settings.EnableLivePreview)
            {
                this.timer.Enabled = true;
            }

            triggerPreviousState = true;

            // All three clock fields start from the configured 5MP base. defaultBasePixelClock is
            // readonly and lets CaptureSDR reset basePixelClock on every call.
            currentPixelClock = settings.BasePixelClock5MP;
            basePixelClock = settings.BasePixelClock5MP;
            defaultBasePixelClock = settings.BasePixelClock5MP;
            powerFrequency = settings.PowerFrequency;
            correctHotPixels = settings.CorrectHotPixels;
            calibratingScanner = settings.CalibratingScanner;
            EnableLivePreviewFrames = settings.EnableLivePreview;
            present = false;
        }

        /// <summary>
        /// Opens or reopens the camera and brings it into live preview. Any exception removes this
        /// scanner from the monitor and is rethrown.
        /// </summary>
        public override void Open(Control parent, Action<Bitmap> frameAvailableCallback)
        {
            try
            {
                log.InfoFormat("UESO: Entered (5MP), scanner version = {0}, driver version {1}", typeof(ScanDataRecord.SDR).Assembly.GetName().Version, DriverVersion.ToString());

                // A handle left open from an earlier session is closed first, so InitialiseCamera
                // starts with a fresh handle.
                if (Connected)
                {
                    log.Warn("UESO:     was connected - so closing our handle...");
                    Close();
                }

                if (!Connected)
                {
                    driver.InitialiseCamera(UniqueId);
                }

                log.Debug("UESO:   loading calibration");
                // Runs while the handle is already open, so the Calibration getter reads the
                // EEPROM without opening and closing the camera itself.
                LoadCalibration();
                log.InfoFormat("  Camera model: {0} rev: {1} sn: {2}",
                    this.calibrationRecord.ModelNumber, this.calibrationRecord.RevisionNumber, this.calibrationRecord.SerialNumber);
                log.Debug("UESO:   configuring GPIO");
                // ConfigureGPIO drives every expander output low, so lasers, LEDs and torch start
                // off until preview setup turns some of them back on.
                ConfigureGPIO();
                this.frameAvailableCallback = frameAvailableCallback;

                // LED enables and charging are switched on only when live preview frames are
                // enabled.
                if (EnableLivePreviewFrames)
                {
                    log.Debug("UESO:   set illumination on");
                    IlluminationCharge = true;
                    IlluminationLeftEnable = true;
                    IlluminationRightEnable = true;
                }

                uEye.Error err;
                log.Debug("UESO:   setting frame rate");
                double actualFrameRate = 0;
                // Requests 25.5 fps; the driver reports the rate it actually set, and that value
                // is logged.
                err = driver.SetFrameRate(25.5, ref actualFrameRate);
                log.DebugFormat("New frame rate: {0}fps", actualFrameRate);
                CheckResult(err);

                log.Debug("UESO:   determining sensor size");

                // Sensor size must be known before the preview bitmap, preview buffers and capture
                // AOIs below are sized from it.
                sensorSize = GetSensorSize();

                // Small bitmap to preview frames in realtime
                previewBitmap = new Bitmap(sensorSize.Width / 2, sensorSize.Height / 2);

                log.Info("UESO:   setting pixel clock");
                err = driver.SetPixelClock(currentPixelClock);
                CheckResult(err);

                // Hot-pixel correction follows the setting: camera automatic correction or none at
                // all.
                if (correctHotPixels)
                {
                    log.Debug("UESO:   enabling camera correction of hotpixels");
                    err = driver.EnableHotPixel(uEye.HOTPIXEL_ENABLE_CAMERA_AUTO);
                    CheckResult(err);
                }
                else
                {
                    log.Debug("UESO:   disabling camera correction of hotpixels");
                    err = driver.EnableHotPixel(uEye.HOTPIXEL_DISABLE_CORRECTION);
                    CheckResult(err);
                }

                log.Info("UESO:   initialising live preview");
                // InitializeLivePreview must come before StartLivePreview, which allocates memory
                // into the buffer records and needs the message window.
                InitializeLivePreview();
                log.Info("UESO:   starting live preview");
                StartLivePreview();

                // Trigger polling is enabled only once the camera is fully configured.
                triggerWatcherEnabled = true;
            }
            catch (Exception ex)
            {
                log.Warn("Failed to open uEyeScanner instance", ex);
                this.monitor.RemoveMisbehavingScanner(this);
                log.Warn("UESO: Throw exception");
                throw;
            }

            log.Info("UESO: Exited");
        }

        /// <summary>
        /// Shuts down all outputs and the driver handle. Each step before ExitCamera sits in a try
        /// whose exceptions are swallowed, and ExitCamera runs in finally, so the handle is
        /// released even if the GPIO writes fail.
        /// </summary>
        public override void Close()
        {
            try
            {
                this.frameAvailableCallback = null;
                // From here on, CheckResult passes ignoreErrors=true to the driver for the rest of
                // the shutdown.
                ignoreErrors = true;
                triggerWatcherEnabled = false;
                Lasers = 0;
                IlluminationLeftEnable = false;
                IlluminationRightEnable = false;
                IlluminationFlash = false;
                IlluminationTorch = false;
                IlluminationCharge = false;
                livePreviewEnabled = false;
                // Dropping the message window and buffer records means InitializeLivePreview has
                // to run again, which Open does.
                livePreviewMessageWindow = null;
                livePreviewImages = null;
                driver.ClearSequence();
            }
            catch (Exception)
            {
            }
            finally
            {
                driver.ExitCamera();
                ignoreErrors = false;
            }
        }

        private void Reopen()
        {
            // Close clears frameAvailableCallback, so it is saved first and handed back to Open.
            var frameCallback = this.frameAvailableCallback;

            log.Info("attempting to close existing device driver handle");

            this.Close();

            log.Info("haved closed existing device driver handle");
            log.Info("attempting to open new device driver handle");

            this.Open(null, frameCallback);

            log.Info("have opened new device driver handle");
        }

        /// <summary>
        /// With start=true, prepares the focus tool. It applies the preview exposure and gain,
        /// stops preview, saves the current settings, sets a centred AOI without subsampling or
        /// binning, turns off automatic gain and shutter, and fixes pixel clock 9, 18 fps, exposure
        /// 50 and gain 10, with lasers off and torch on. With start=false it only restarts preview.
        /// </summary>
        public void SetUpFocusTool(bool start)
        {
            if (start == true)
            {
                // restore pixel clock to previewpixel clock
                driver.SetPixelClock(currentPixelClock);
                // Preview stops after the preview exposure and gain are applied, so the focus
                // setup starts from those values.
                StopLivePreview();

                double f = double.NaN;

                driver.SetExposure(previewExposure);
                driver.SetHardwareGain(previewGain, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);

                // Centres the capture AOI on the sensor and the ROI inside it. With sizes 512 and
                // 256 the ROI starts 128 pixels in from each AOI edge, and a sensor width of 2000
                // gives an AOI X of 744.
                focusCaptureAoi.X = (sensorSize.Width - focusCaptureAoi.Width) / 2;
                focusCaptureAoi.Y = (sensorSize.Height - focusCaptureAoi.Height) / 2;

                xOffsetRoi = (focusCaptureAoi.Width - roiWidth) / 2;
                yOffsetRoi = (focusCaptureAoi.Height - roiHeight) / 2;

                n_pixels = roiWidth * roiHeight;
                int n_Avg_max = 16;
                // Trigger polling stays off until CaptureFocusToolData re-enables it in its
                // finally block.
                triggerWatcherEnabled = false;

                savedExposure = Double.NaN;
                savedGain = 0;

                driver.GetPixelClock(ref savedPixelClock);
                driver.GetExposure(ref savedExposure);
                savedGain = (int)driver.SetHardwareGain((int)uEye.GetGains.IS_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);

                SetupImageCapture();

                double[] f_new = new double[n_Avg_max];
                double[] f_old = new double[n_Avg_max];

                // Read out Frame internal states - no live_mode selection!!
                horizontal_window = new double[roiWidth];
                vertical_window = new double[roiWidth];

                // Taper windows: the outer quarter at each end follows a raised-cosine ramp and
                // the middle half stays 1.0. With 256 samples, window_length is 64. Entry 0 is
                // 0.5*(1-cos(pi/65)), about 0.0006, entry 63 is about 0.9994, and entries 64 to
                // 191 stay 1.0. Each ramp value is mirrored to the opposite end.
                int window_length = roiWidth / 4;
                uEye.Error err;
                double autoParameter;
                double exposureTime, exposureTime2;
                int gain;
                const double microsecs = 1.0;
                double frameRate;
                int restoreGain;
                double actualFramerate;
                bool setParameters;

                for (int i = 0; i < roiWidth; i++)
                {
                    horizontal_window[i] = 1.0;
                }

                for (int i = 0; i < window_length; i++)
                {
                    horizontal_window[i] = 0.5 * (1.0 - Math.Cos((i + 1) * (Math.PI) / (window_length + 1)));
                    horizontal_window[roiWidth - i - 1] = horizontal_window[i];
                }

                window_length = roiHeight / 4;

                for (int i = 0; i < roiHeight; i++)
                {
                    vertical_window[i] = 1.0;
                }

                for (int i = 0; i < window_length; i++)
                {
                    vertical_window[i] = 0.5 * (1.0 - Math.Cos((i + 1) * (Math.PI) / (window_length + 1)));
                    vertical_window[roiHeight - i - 1] = vertical_window[i];
                }


                driver.SetSubSampling(uEye.SUBSAMPLING_DISABLE);
                driver.SetBinning(uEye.BINNING_DISABLE);
                err = driver.SetAOI(focusCaptureAoi);
                // Reading the AOI back leaves focusCaptureAoi holding the geometry the driver
                // actually applied. CaptureFocusToolData sizes its frame from it.
                err = driver.GetAOI(ref focusCaptureAoi);
                autoParameter = 0;
                // Passing 0 disables automatic sensor gain and shutter, so the fixed exposure and
                // gain below stay in effect while the tool runs.
                err = driver.SetAutoParameter((int)uEye.AutoParamCmd.IS_SET_ENABLE_AUTO_SENSOR_GAIN_SHUTTER, ref autoParameter, ref f);

                // Gain is overwritten, this step is very important
                gain = 5;

                gain = 30;

                gain = 20;
                gain = 10;

                exposureTime = 50.0;
                exposureTime2 = double.NaN;

                frameRate = 18.0;
                // Overwrites the shared currentPixelClock. ConfigureLivePreview recalculates it
                // from basePixelClock when preview restarts.
                currentPixelClock = 9;
                err = driver.SetPixelClock(currentPixelClock);
                CheckResult(err);
                actualFramerate = double.NaN;
                restoreGain = 0;

                driver.SetFrameRate(frameRate, ref actualFramerate);
                driver.SetExposure(exposureTime);
                driver.GetExposure(ref exposureTime2);
                driver.SetHardwareGain(gain, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);
                restoreGain = (int)driver.SetHardwareGain((int)uEye.GetGains.IS_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);
                driver.SetEdgeEnhancement(laser_EdgeEnhancement);

                setParameters = true;
                // Lasers off and torch on, so the focus image is lit only by the torch.
                Lasers = 0;
                IlluminationTorch = true;
            }
            else
            {
                StartLivePreview();
            }

            return;
        }


        /// <summary>
        /// Captures one frame with the focus settings and measures sharpness on the green channel
        /// of the ROI. mean_w is the window-weighted mean, max_pixel_value is the raw maximum, and
        /// variance is the variance of the mean-subtracted, window-weighted values. Returns true
        /// when FreezeVideo did not report success.
        /// </summary>
        public unsafe bool CaptureFocusToolData(out double mean_w, out double max_pixel_value, out double variance, out System.Drawing.Image frame)
        {
            uEye.Error err;

            double[,] pixel_u = new double[roiHeight, roiWidth];

            try
            {
                frame = null;

                variance = Double.NaN;
                max_pixel_value = 0;
                mean_w = 0;

                ScanDataRecord.Frame im1;

                im1 = new ScanDataRecord.Frame(focusCaptureAoi.Width, focusCaptureAoi.Height);

                PixelArray texture1;

                Int32 m_s_id = 0;

                // The frame's buffer is registered as driver memory and made active, so
                // FreezeVideo writes straight into im1. It is released after the analysis.
                CheckResult(driver.SetAllocatedImageMem(im1.Image.Width, im1.Image.Height, 24, im1.Image.Buffer, ref m_s_id));
                CheckResult(driver.SetImageMem(im1.Image.Buffer, m_s_id));

                err = driver.FreezeVideo(PreviewGainInitial);
                CheckResult(err);

                if (err == uEye.Error.IS_SUCCESS)
                {
                    texture1 = im1.Image.Copy();
                    double mean_pu;
                    double mean_u = 0;
                    double var_pu;
                    double tmp;

                    for (int i = 0; i < roiHeight; i++)
                    {
                        for (int j = 0; j < roiWidth; j++)
                        {
                            // ROI pixels are taken from the green channel at the offsets
                            // SetUpFocusTool computed, so that method has to run first.
                            pixel_u[i, j] = texture1[yOffsetRoi + i, xOffsetRoi + j].g;
                            max_pixel_value = Math.Max(max_pixel_value, pixel_u[i, j]);
                            mean_u += pixel_u[i, j];
                            mean_w += pixel_u[i, j] * horizontal_window[j] * vertical_window[i];
                        }
                    }

                    // Both means are divided by n_pixels, the full ROI count. A uniform green of
                    // 100 therefore gives a mean_u of 100 and a lower mean_w, because the tapered
                    // border counts for less.
                    mean_u = mean_u / n_pixels;
                    mean_w = mean_w / n_pixels;

                    mean_pu = 0;
                    var_pu = 0;

                    for (int i = 0; i < roiHeight; i++)
                    {
                        for (int j = 0; j < roiWidth; j++)
                        {
                            // Deviation from the unweighted mean, then tapered, so pixels near the
                            // ROI border add little to the sharpness measure.
                            tmp = (pixel_u[i, j] - mean_u) * horizontal_window[j] * vertical_window[i];
                            var_pu += tmp * tmp;
                            mean_pu += tmp;
                        }
                    }

                    // variance = mean(tmp^2) - mean(tmp)^2 over the tapered deviations. A flat
                    // image gives 0, and more edge detail inside the ROI gives a larger value.
                    variance = var_pu / n_pixels - Math.Pow(mean_pu / n_pixels, 2);

                    frame = im1.Image.ToBitmap();
                }

                CheckResult(driver.FreeImageMem(im1.Image.Buffer, m_s_id));
            }
            finally
            {
                // Trigger polling resumes whether or not the capture succeeded.
                triggerWatcherEnabled = true;
            }
            return (err != uEye.Error.IS_SUCCESS);
        }


        /// <summary>
        /// Captures the frames used for scanner calibration. It takes three single-laser frames,
        /// then left-LED and right-LED texture frames that are blended into one texture, and packs
        /// them with a design-value calibration record into an SDR_Star. With use_fixed_exposure
        /// the fixed exposures are used; otherwise each step runs a peak-based exposure search.
        /// finally restores camera settings and preview.
        /// </summary>
        public unsafe ScanDataRecord.SDR CaptureCalibrationSDR(bool use_fixed_exposure)
        {
            ScanDataRecord.SDR_Star sdr = null;
            uEye.Error err;
            long t;
            bool isAborted = false;

            long texture_calibration_wait = 200;
            uint laser_clock = 24;
            uint texture_clock = 24;
            int laser_gamma = 160, texture_gamma = 100;
            uint savedEdge = 0;
            uint savedPixelClock = 0;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            Frame textureIm = null;
            Frame imLeftLED = null;
            Frame imRightLED = null;
            int textureIm_id = 0;
            int imLeftLED_id = 0;
            int imRightLED_id = 0;
            Frame[] images = null;
            int[] imagesID = null;

            int currentColorMode = -1, demosaicFilterModeTmp = -1, demosaicColorModeTmp = -1;

            // The current colour converter is saved and replaced with software 3x3 demosaicing for
            // the calibration frames. finally restores the saved mode.
            int colorMode = (int)driver.SetColorMode(uEye.IS_GET_COLOR_MODE);
            driver.GetColorConverter(colorMode, ref currentColorMode, ref demosaicFilterModeTmp, ref demosaicColorModeTmp);
            driver.SetColorConverter(colorMode, (int)uEye.DemosaicFilter.IS_CONV_MODE_SOFTWARE_3X3);

            try
            {
                triggerWatcherEnabled = false;

                double textureExposureStart, textureExposureFixed;
                int texture_gain = 12;
                int texture_AE_threshold_LLimit = 200;
                int texture_AE_threshold_HLimit = 250;
                int texture_AE_NumTries = 12;
                double texture_exposure_factor = 4;
                double sdrTextureLeftLEDIntensity = 0, sdrTextureRightLEDIntensity = 0;
                double laserExposureStart, laserExposureFixed;
                int sizeDivisor = 1;
                int laser_gain = 0;
                int laser_AE_threshold_LLimit = 200;
                int laser_AE_threshold_HLimit = 250;
                int laser_AE_NumTries = 12;
                double laser_exposure_factor = 1.75;

                byte[] laserMasks = { Laser1, Laser2, Laser3 };      // can be different for each laser

                // Start and fixed exposures for the search; the 5MP model gets its own texture
                // values.
                if (Model == ScanDataRecord.CameraModel.SilhouetteStar5MP)
                {
                    textureExposureStart = 75;
                    laserExposureStart = 1.5;
                    textureExposureFixed = 115;
                    laserExposureFixed = 3.5;
                }
                else
                {
                    textureExposureStart = 100;
                    laserExposureStart = 1.5;
                    textureExposureFixed = 125;
                    laserExposureFixed = 3.5;
                }

                byte laser_red_max, textureMax;
                int counter;

                Size calSensorSize = GetSensorSize();

                imLeftLED = new Frame(calSensorSize.Width, calSensorSize.Height);
                imRightLED = new Frame(calSensorSize.Width, calSensorSize.Height);
                textureIm = new Frame(calSensorSize.Width, calSensorSize.Height);

                // With sizeDivisor 1, the laser frames are full sensor size and subsampling is
                // disabled below. With 2 they would be half size and use 2x subsampling.
                Frame laser1Im = new Frame(calSensorSize.Width / sizeDivisor, calSensorSize.Height / sizeDivisor);
                Frame laser2Im = new Frame(calSensorSize.Width / sizeDivisor, calSensorSize.Height / sizeDivisor);
                Frame laser3Im = new Frame(calSensorSize.Width / sizeDivisor, calSensorSize.Height / sizeDivisor);

                double initialExposure = double.NaN;
                int initialGain = 0;
                double exposureMs = double.NaN;
                double actualExposure = double.NaN;
                double requestedExposure = double.NaN;
                double baseLaserExposure = double.NaN;

                driver.GetExposure(ref initialExposure);
                initialGain = (int)driver.SetHardwareGain((int)uEye.GetGains.IS_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);
                driver.GetEdgeEnhancment(ref savedEdge);
                driver.GetPixelClock(ref savedPixelClock);

                // Preview stops first so its sequence buffers are freed, then capture switches to
                // DIB mode and RGB24 for the 24-bit frame buffers.
                StopLivePreview();
                SetupImageCapture();

                // Capture the laser frames first
                driver.SetPixelClock(laser_clock);
                driver.SetGamma(laser_gamma);
                driver.SetBinning(uEye.BINNING_DISABLE);

                if (sizeDivisor == 2)
                {
                    driver.SetSubSampling(uEye.SUBSAMPLING_2X_VERTICAL + uEye.SUBSAMPLING_2X_HORIZONTAL);
                }
                else
                {
                    driver.SetSubSampling(uEye.SUBSAMPLING_DISABLE);
                }

                // Laser frames are captured with edge enhancement 0, lasers only, and torch and
                // flash both off.
                driver.SetEdgeEnhancement(0);

                driver.SetExposure(laserExposureStart);
                driver.GetExposure(ref exposureMs);

                driver.SetHardwareGain(laser_gain, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);

                IlluminationTorch = false;
                IlluminationFlash = false;

                images = new Frame[] { laser1Im, laser2Im, laser3Im };
                imagesID = new int[images.Length];
                // Each laser frame's buffer is registered with the driver up front. SetImageMem
                // then picks which one the next capture fills.
                for (var i = 0; i < images.Length; i++)
                {
                    err = driver.SetAllocatedImageMem(images[i].Image.Width, images[i].Image.Height, 24, images[i].Image.Buffer, ref imagesID[i]);
                    CheckResult(err);
                }

                for (var laser = 0; laser < images.Length; laser++)
                {
                    // laserMasks holds the bit patterns 1, 2 and 4, so exactly one laser
                    // is on for each image.
                    Lasers = laserMasks[laser];

                    err = driver.SetImageMem(images[laser].Image.Buffer, imagesID[laser]);
                    CheckResult(err);

                    // The exposure search repeats until the brightest red pixel lies between 200
                    // and 250, or until 12 tries have been used. Each laser's search starts from
                    // the exposure the previous laser ended on, because that exposure is restored
                    // after each laser's capture.
                    if (use_fixed_exposure)
                    {
                        exposureMs = laserExposureFixed;
                    }
                    else
                    {
                        // Take test frames just with a single laser
                        counter = 0;
                        laser_red_max = 0;

                        while (((laser_red_max < laser_AE_threshold_LLimit) | (laser_red_max > laser_AE_threshold_HLimit)) & (counter < laser_AE_NumTries))
                        {
                            CaptureCalibrationFrame("laser_" + (laser + 1).ToString() + " AE");

                            t = sw.ElapsedMilliseconds + texture_calibration_wait;

                            while ((sw.ElapsedMilliseconds < t) && isAborted)
                            {
                                t--; t++;
                            }

                            var im_laser_AE = images[laser].Image;

                            laser_red_max = 0;
                            for (var y = 0; y < im_laser_AE.Height; y++)
                            {
                                for (var x = 0; x < im_laser_AE.Width; x++)
                                {
                                    byte tmp = im_laser_AE[y][x].r;
                                    if (tmp > laser_red_max) laser_red_max = tmp;
                                }
                            }

                            // An all-black frame is treated as a peak of 128 so the log in the
                            // scaling step below stays finite.
                            if (laser_red_max == 0)
                            {
                                laser_red_max = 128;
                            }

                            if (laser_red_max < laser_AE_threshold_LLimit)
                            {
                                // Exposure is scaled by (250/peak)^1.6 and rounded to a whole
                                // number. For example, 1.5 with a peak of 100 gives 1.5*2.5^1.6,
                                // about 6.498, which rounds to 6.
                                requestedExposure = (int)Math.Round(exposureMs * Math.Exp(laser_gamma / 100.0 * (Math.Log(AE_laser_targetRedMax) - Math.Log(laser_red_max))));
                            }
                            else if (laser_red_max > laser_AE_threshold_HLimit)
                            {
                                // Above 250 the exposure drops to a quarter, so a saturated frame
                                // recovers quickly.
                                requestedExposure = exposureMs / 4;
                            }
                            else
                            {
                                requestedExposure = exposureMs;
                            }

                            // The exposure the driver actually set is read back and becomes the
                            // starting point for the next iteration.
                            driver.SetExposure(requestedExposure);
                            driver.GetExposure(ref actualExposure);
                            exposureMs = actualExposure;

                            counter++;
                        }
                    }

                    baseLaserExposure = exposureMs;
                    // The kept laser frame is taken at 1.75 times the searched exposure, so 6
                    // becomes 10.5.
                    requestedExposure = exposureMs * laser_exposure_factor;
                    driver.SetExposure(requestedExposure);
                    driver.GetExposure(ref actualExposure);

                    CaptureCalibrationFrame("laser_" + (laser + 1).ToString());

                    t = sw.ElapsedMilliseconds + texture_calibration_wait;

                    while ((sw.ElapsedMilliseconds < t) && isAborted)
                    {
                        t--; t++;
                    }

                    int saturatedCount = 0;
                    var im_laser = images[laser].Image;
                    laser_red_max = 0;

                    for (var y = 0; y < im_laser.Height; y++)
                    {
                        for (var x = 0; x < im_laser.Width; x++)
                        {
                            if (im_laser[y][x].r == 255)
                            {
                                saturatedCount++;
                            }
                        }
                    }

                    // Base exposure is restored, so the next laser's search starts from it rather
                    // than from the 1.75x value.
                    driver.SetExposure(baseLaserExposure);
                    driver.GetExposure(ref exposureMs);
                }

                // Capture the Texture images

                driver.SetPixelClock(texture_clock);
                // Texture settings: pixel clock 24, edge enhancement 1, gamma 100, no subsampling
                // or binning, the texture start exposure and gain 12, torch on and lasers off.
                driver.SetEdgeEnhancement(1);
                driver.SetGamma(texture_gamma);
                driver.SetSubSampling(uEye.SUBSAMPLING_DISABLE);
                driver.SetBinning(uEye.BINNING_DISABLE);

                driver.SetExposure(textureExposureStart);
                driver.GetExposure(ref exposureMs);
                driver.SetHardwareGain(texture_gain, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);

                IlluminationFlash = false;
                IlluminationTorch = true;
                Lasers = 0;

                // textureIm is the active buffer during the texture exposure search. The left and
                // right LED buffers are only registered here and selected later.
                err = driver.SetAllocatedImageMem(textureIm.Image.Width, textureIm.Image.Height, 24, textureIm.Image.Buffer, ref textureIm_id);
                CheckResult(err);
                err = driver.SetImageMem(textureIm.Image.Buffer, textureIm_id);
                CheckResult(err);
                err = driver.SetAllocatedImageMem(imLeftLED.Image.Width, imLeftLED.Image.Height, 24, imLeftLED.Image.Buffer, ref imLeftLED_id);
                CheckResult(err);
                err = driver.SetAllocatedImageMem(imRightLED.Image.Width, imRightLED.Image.Height, 24, imRightLED.Image.Buffer, ref imRightLED_id);
                CheckResult(err);

                if (use_fixed_exposure)
                {
                    exposureMs = textureExposureFixed;
                }
                else
                {
                    counter = 0;
                    textureMax = 0;

                    while (((textureMax < texture_AE_threshold_LLimit) | (textureMax > texture_AE_threshold_HLimit)) & (counter < texture_AE_NumTries))
                    {
                        CaptureCalibrationFrame("texture AE");

                        t = sw.ElapsedMilliseconds + texture_calibration_wait;

                        while ((sw.ElapsedMilliseconds < t) && isAborted)
                        {
                            t--; t++;
                        }

                        var im_tex = textureIm.Image;
                        textureMax = 0;

                        // The texture search uses the intensity value p.i and starts at row 1 and
                        // column 1.
                        for (var y = 1; y < im_tex.Height; y++)
                        {
                            for (var x = 1; x < im_tex.Width; x++)
                            {
                                Galtetec.ImageProcessing.pixel p = im_tex[y][x];
                                if (p.i > textureMax) textureMax = (byte)p.i;
                            }
                        }

                        if (textureMax == 0)
                        {
                            textureMax = 128;
                        }

                        if (textureMax < texture_AE_threshold_LLimit)
                        {
                            // Exposure scales linearly toward 250. For example, 75 with a peak of
                            // 150 gives 250*75/150 = 125.
                            requestedExposure = texture_AE_threshold_HLimit * exposureMs / textureMax;
                        }
                        else if (textureMax > texture_AE_threshold_HLimit)
                        {
                            requestedExposure = exposureMs / 4;
                        }
                        else
                        {
                            requestedExposure = exposureMs;
                        }

                        driver.SetExposure(requestedExposure);
                        driver.GetExposure(ref actualExposure);
                        exposureMs = actualExposure;

                        counter++;
                    }
                }

                // verify left-right LED ratio
                {
                    // LED balance check: one frame with only the left LED, then one with only the
                    // right, both at the searched exposure. The final texture captures later
                    // overwrite both buffers.
                    IlluminationRightEnable = false;
                    err = driver.SetImageMem(imLeftLED.Image.Buffer, imLeftLED_id);
                    CheckResult(err);
                    CaptureCalibrationFrame("texture_left_LED_check");
                    t = sw.ElapsedMilliseconds + texture_calibration_wait;

                    while ((sw.ElapsedMilliseconds < t) && isAborted)
                    {
                        t--; t++;
                    }
                    IlluminationLeftEnable = false;
                    IlluminationRightEnable = true;

                    err = driver.SetImageMem(imRightLED.Image.Buffer, imRightLED_id);
                    CheckResult(err);
                    CaptureCalibrationFrame("texture_right_LED_check");
                    t = sw.ElapsedMilliseconds + texture_calibration_wait;

                    while ((sw.ElapsedMilliseconds < t) && isAborted)
                    {
                        t--; t++;
                    }
                }
                // Both LEDs are enabled again before the intensity sums are taken.
                IlluminationLeftEnable = true;

                var im = imLeftLED.Image;
                var im2 = imRightLED.Image;

                for (var x = 0; x < calSensorSize.Width; x++)
                {
                    for (var y = 0; y < calSensorSize.Height; y++)
                    {
                        sdrTextureLeftLEDIntensity += im[y][x].i;
                        sdrTextureRightLEDIntensity += im2[y][x].i;
                    }
                }

                // The ratio is |L - R| divided by the mean of L and R. Sums of 100 and 90 give
                // 10/95, about 0.105, which is above the 0.10 limit. The formatted ratio message
                // goes into the calibration record.
                var intensityRatioResult = Math.Abs(sdrTextureLeftLEDIntensity - sdrTextureRightLEDIntensity) / (0.5 * (sdrTextureLeftLEDIntensity + sdrTextureRightLEDIntensity));
                string ledCheckMessage = String.Format("Ratio of left/right LED intensities (abs(delta)/mean) = {0:0.000}", intensityRatioResult);
                if (intensityRatioResult > 0.10)
                {
                    var msg = String.Format("Ratio of left/right LED intensities (abs(delta)/mean) = {0:0.000} > 0.1", intensityRatioResult);
                }

                // The final texture frames use four times the searched exposure: first with only
                // the left LED into imLeftLED, then with only the right LED into imRightLED.
                requestedExposure = exposureMs * texture_exposure_factor;
                driver.SetExposure(requestedExposure);
                driver.GetExposure(ref actualExposure);
                IlluminationRightEnable = false;
                err = driver.SetImageMem(imLeftLED.Image.Buffer, imLeftLED_id);
                CheckResult(err);

                CaptureCalibrationFrame("texture_left"); //LR
                t = sw.ElapsedMilliseconds + texture_calibration_wait;

                while ((sw.ElapsedMilliseconds < t) && isAborted)
                {
                    t--; t++;
                }
                IlluminationLeftEnable = false;
                IlluminationRightEnable = true;
                err = driver.SetImageMem(imRightLED.Image.Buffer, imRightLED_id);
                CheckResult(err);

                CaptureCalibrationFrame("texture_right"); // RL
                t = sw.ElapsedMilliseconds + texture_calibration_wait;

                while ((sw.ElapsedMilliseconds < t) && isAborted)
                {
                    t--; t++;
                }
                IlluminationLeftEnable = true;

                // Columns left of x0 come from the left-LED image, a centred band blendSize =
                // Width/4 wide fades between the two images, and the remaining columns come from
                // the right-LED image. leftBlend runs from 0 toward 1 as
                // 0.5*(1+sin(pi*(i-B/2)/B)), so the band starts purely left. A width of 2000 gives
                // B=500 and x0=750, so columns 750 to 1249 are blended.
                int blendSize = calSensorSize.Width / 4;
                double[] leftBlend = new double[blendSize];
                double[] rightBlend = new double[blendSize];

                for (int i = 0; i < blendSize; i++)
                {
                    leftBlend[i] = 0.5 * (1.0 + Math.Sin(Math.PI * (i - blendSize / 2.0) / blendSize));
                    rightBlend[i] = 1.0 - leftBlend[i];
                }

                var leftTexture = imLeftLED.Image;
                var rightTexture = imRightLED.Image;
                var blendedTexture = textureIm.Image;

                // j is shared by the three loops, so each one continues from the column where the
                // previous one stopped.
                int j;
                int x0 = (blendedTexture.Width - blendSize) / 2;

                for (j = 0; j < x0; j++)      // left-only texture to left of blended region
                {
                    for (int i = 0; i < blendedTexture.Height; i++)
                    {
                        blendedTexture[i][j] = leftTexture[i][j];
                    }
                }

                for (int i = 0; i < blendSize; i++)    // blended region
                {
                    for (int k = 0; k < blendedTexture.Height; k++)
                    {
                        // At band position i the left image is weighted by rightBlend[i] and the
                        // right image by leftBlend[i]; the two weights always add up to 1.
                        blendedTexture[k][j] = rightBlend[i] * leftTexture[k][j] + leftBlend[i] * rightTexture[k][j];
                    }

                    j++;
                }

                for (; j < blendedTexture.Width; j++)     // right-only texture to right of blended region
                {
                    for (int i = 0; i < blendedTexture.Height; i++)
                    {
                        blendedTexture[i][j] = rightTexture[i][j];
                    }
                }

                // Create the calibration record

                var cal = new CalibrationRecord_Star();

                cal.setInternalCameraInfo(InternalCameraModelNumber, InternalCameraRevisionNumber, InternalCameraSerialNumber);
                // The record starts from the values GetDesignValues returns. The lines below fill
                // in the model number, target version and LED measurements.
                cal = CalibrationRecord_Star.GetDesignValues(ScanDataRecord.CameraModel.SilhouetteStar3MP);

                cal.ModelNumber = (int)Model;
                cal.CalibrationTargetVersion = 2;
                cal.LeftLEDStrength = sdrTextureLeftLEDIntensity;
                cal.RightLEDStrength = sdrTextureRightLEDIntensity;
                cal.LEDRatioMessage = ledCheckMessage;

                ScanDataRecord.ScannerInfo scanInfo = new ScanDataRecord.ScannerInfo(-1, -1, -1, -1, -1, -1, "InvalidSN");

                // The SDR takes ownership of the four frames; the LED frames are not passed in.
                sdr = new ScanDataRecord.SDR_Star(cal, scanInfo, textureIm, laser1Im, laser2Im, laser3Im);
            }
            finally
            {
                // Frees every driver registration made above. The null checks cover an exception
                // thrown before those frames were created.
                if (images != null)
                {
                    for (var i = 0; i < images.Length; i++)
                    {
                        driver.FreeImageMem(images[i].Image.Buffer, imagesID[i]);
                    }
                }

                if (textureIm != null) driver.FreeImageMem(textureIm.Image.Buffer, textureIm_id);
                if (imLeftLED != null) driver.FreeImageMem(imLeftLED.Image.Buffer, imLeftLED_id);
                if (imRightLED != null) driver.FreeImageMem(imRightLED.Image.Buffer, imRightLED_id);

                driver.SetEdgeEnhancement(savedEdge);
                driver.SetPixelClock(savedPixelClock);

                // Preview restarts before exposure and gain are set, so the preview exposure and
                // gain are what remain active afterwards.
                StartLivePreview();

                driver.SetExposure(previewExposure);
                driver.SetHardwareGain(previewGain, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);

                driver.SetColorConverter(colorMode, currentColorMode);
                driver.SetGamma(laser_gamma);

                // Trigger polling resumes even after a failed calibration capture.
                triggerWatcherEnabled = true;
            }
            return sdr;
        }

        internal override void SetPresent(bool state)
        {
            present = state;
        }

        /// <summary>
        /// Reads length bytes of EEPROM from address 0, two bytes per I2C read, with write
        /// protection asserted first. An odd length drops the second byte of the last read: a
        /// length of 5 reads at addresses 0, 2 and 4 and keeps 5 bytes.
        /// </summary>
        private byte[] ReadConfigurationData(int length)
        {
            var output = new byte[length];

            // Write protect EEPROM before reading.
            EEPROMWriteProtect = true;

            var addr = 0;

            while (addr < length)
            {
                var data = new byte[2];
                var result = driver.ReadI2C(memoryI2cAddr, (addr | 0x10000000), data, 2);
                CheckResult(result);

                // uEye writes with little endian, so the least significant
                // byte comes first.
                output[addr++] = data[0];

                // This bound check keeps the second byte of the final read out of output when
                // length is odd.
                if (addr < output.Length)
                {
                    output[addr++] = data[1];
                }
            }

            return output;
        }

        /// <summary>
        /// Writes data to the EEPROM from address 0 in two-byte chunks with write protection
        /// lifted. It then reads the whole range back and throws ApplicationException on the first
        /// byte that differs. Write protection is set again in finally, even on failure.
        /// </summary>
        private void WriteConfigurationData(byte[] data)
        {
            var addr = 0;

            try
            {
                EEPROMWriteProtect = false;

                for (; addr < data.Length; addr += 2)
                {
                    // uEye writes with little endian, so write the least significant
                    // byte first.
                    var chunk = new byte[2] { data[addr], 0x00 };

                    // For an odd length the last chunk keeps 0x00 as its second byte.
                    if ((addr + 1) < data.Length)
                    {
                        chunk[1] = data[addr + 1];
                    }

                    var result = driver.WriteI2C(memoryI2cAddr, (addr | 0x10000000), chunk, 2);
                    CheckResult(result);
                }

                // The read-back also asserts write protection, because ReadConfigurationData sets
                // it before reading.
                var verifyBuffer = ReadConfigurationData(data.Length);
                for (var i = 0; i < data.Length; i++)
                {
                    if (data[i] != verifyBuffer[i])
                    {
                        throw new ApplicationException(String.Format("EPROM verify failed (Byte #{0}, wrote {1}, read {2})", i, data[i], verifyBuffer[i]));
                    }
                }
            }
            finally
            {
                EEPROMWriteProtect = true;
            }
        }

        /// <summary>
        /// Throws when any byte of the SHA-1 of data[offset .. offset+length) differs from
        /// expectedChecksum. The loop runs over all 20 computed bytes, so expectedChecksum needs at
        /// least 20.
        /// </summary>
        private void VerifyChecksum(byte[] data, int offset, int length, byte[] expectedChecksum)
        {
            var calculated = CalculateChecksum(data, offset, length);

            for (var i = 0; i < calculated.Length; i++)
            {
                if (calculated[i] != expectedChecksum[i])
                {
                    throw new ApplicationException("Incorrect checksum detected");
                }
            }
        }

        /// <summary>
        /// SHA-1 through the CNG provider; the result is always 20 bytes.
        /// </summary>
        private byte[] CalculateChecksum(byte[] data, int offset, int length)
        {
            using (HashAlgorithm provider = new SHA1Cng())
            {
                return provider.ComputeHash(data, offset, length);
            }
        }

        /// <summary>
        /// Copies a marshalable struct into buffer at offset by pinning the array, so the buffer
        /// needs at least offset plus the struct's marshalled size. Passing false means nothing
        /// already at the target is freed first.
        /// </summary>
        private unsafe void MarshalToBuffer(byte[] buffer, int offset, object data)
        {
            fixed (byte* ptr = buffer)
            {
                Marshal.StructureToPtr(data, (IntPtr)(ptr + offset), false);
            }
        }

        /// <summary>
        /// Overload for raw bytes, used to place the serialized data right after the header.
        /// </summary>
        private void MarshalToBuffer(byte[] buffer, int offset, byte[] data)
        {
            System.Buffer.BlockCopy(data, 0, buffer, offset, data.Length);
        }

        /// <summary>
        /// Reads exactly the marshalled header size from EEPROM address 0 and converts it to the
        /// struct. It then verifies the header checksum over every byte except the trailing
        /// HeaderChecksum-sized block.
        /// </summary>
        private unsafe CameraCalibrationHeaderStruct GetCameraCalibrationHeader()
        {
            var headerSize = Marshal.SizeOf(typeof(CameraCalibrationHeaderStruct));
            var headerData = ReadConfigurationData(headerSize);
            fixed (byte* dataPtr = headerData)
            {
                var header = (CameraCalibrationHeaderStruct)Marshal.PtrToStructure((IntPtr)dataPtr, typeof(CameraCalibrationHeaderStruct));

                VerifyChecksum(headerData, 0, headerSize - header.HeaderChecksum.Length, header.HeaderChecksum);
                return header;
            }
        }

        /// <summary>
        /// Bit masks for GPIO bank 0: the lasers use bits 0 to 2, followed by the LED enables,
        /// supercap charge and torch. BuzzerGPIOMask belongs to bank 1.
        /// </summary>
        const int Laser1 = 0x01;
        const int Laser2 = 0x02;
        const int Laser3 = 0x04;
        const int LED1_EN_GPIOMask = 0x10; //LED_EN
        const int LED2_EN_GPIOMask = 0x08;
        const int SUPERCAP_CHG_EN_GPIOMask = 0x80;
        const int TorchGPIOMask = 0x20;
        const int BuzzerGPIOMask = 0x01;


        /// <summary>
        /// Drives every output of both GPIO banks low and writes a zero byte to expander registers
        /// 0x06 and 0x07. While calibratingScanner is set, the results of these calls are not
        /// passed to CheckResult, and the same holds for every GPIO helper below.
        /// </summary>
        private void ConfigureGPIO()
        {
            var err = driver.SetIOMask(0);

            if (!calibratingScanner)
            {
                CheckResult(err);
            }

            err = driver.SetFlashStrobe((int)uEye.FlashCmd.FLASH_MODE_OFF, (int)uEye.FlashCmd.IS_FLASH_IO_PORT_1);

            if (!calibratingScanner)
            {
                CheckResult(err);
            }

            SetGPIO_Bank0(0, 0xFF);
            SetGPIO_Bank1(0, 0xFF);

            var bank1_ModeByte = new byte[1];
            err = driver.WriteI2C(GPIOI2cAddr, 0x06, bank1_ModeByte, 1);

            if (!calibratingScanner)
            {
                CheckResult(err);
            }

            err = driver.WriteI2C(GPIOI2cAddr, 0x07, bank1_ModeByte, 1);

            if (!calibratingScanner)
            {
                CheckResult(err);
            }
        }

        /// <summary>
        /// Reads register 0x02 (bank 0) and returns only the bits in mask. A register value of 0x25
        /// read with mask 0x07 returns 0x05.
        /// </summary>
        private byte GetGPIO_Bank0(byte mask)
        {
            var data = new byte[1];

            var err = driver.ReadI2C(GPIOI2cAddr, 0x02, data, data.Length);

            if (!calibratingScanner)
            {
                CheckResult(err);
            }

            return (byte)(data[0] & mask);
        }


        /// <summary>
        /// Read-modify-write, so only bits inside mask change. With a register value of 0x25, mask
        /// 0x07 and value 0x02, it writes (0x25 &amp; 0xF8) | 0x02 = 0x22.
        /// </summary>
        private void SetGPIO_Bank0(byte value, byte mask)
        {
            var oldValue
                = GetGPIO_Bank0(0xFF);

            var data = new byte[] { (byte)((oldValue & ~mask) | (value & mask)) };
            var err = driver.WriteI2C(GPIOI2cAddr, 0x02, data, data.Length);

            if (!calibratingScanner)
            {
                CheckResult(err);
            }
        }

        /// <summary>
        /// The bool overload sets every bit of mask when true and clears them all when false.
        /// </summary>
        private void SetGPIO_Bank0(bool value, byte mask)
        {
            SetGPIO_Bank0((byte)(value ? mask : 0x00), mask);
        }

        /// <summary>
        /// Same read and read-modify-write pair as bank 0, but on register 0x03.
        /// </summary>
        private byte GetGPIO_Bank1(byte mask)
        {
            var data = new byte[1];
            var err = driver.ReadI2C(GPIOI2cAddr, 0x03, data, data.Length);

            if (!calibratingScanner)
            {
                CheckResult(err);
            }

            return (byte)(data[0] & mask);
        }

        private void SetGPIO_Bank1(byte value, byte mask)
        {
            var oldValue
                = GetGPIO_Bank1(0xFF);

            var data = new byte[] { (byte)((oldValue & ~mask) | (value & mask)) };
            var err = driver.WriteI2C(GPIOI2cAddr, 0x03, data, data.Length);

            if (!calibratingScanner)
            {
                CheckResult(err);
            }
        }

        private void SetGPIO_Bank1(bool value, byte mask)
        {
            SetGPIO_Bank1((byte)(value ? mask : 0x00), mask);
        }

        /// <summary>
        /// Changes one bit of currentState and, only when that bit actually changes, writes all
        /// three laser bits under mask 0x07. An unchanged laser causes no I2C write.
        /// </summary>
        private void ConditionallySetLaser(ref byte currentState, byte value, byte bitNo)
        {
            var mask = (byte)(1 << bitNo);

            if ((currentState & mask) != (value & mask))
            {
                currentState &= (byte)~mask;
                currentState |= (byte)(value & mask);

                {
                    log.DebugFormat("SETTING LASER BIT {0} TO {1}", bitNo, (value & mask) != 0 ? "on" : "off");
                    // The write carries currentState, so changes made to lower bits in earlier
                    // calls are written again unchanged.
                    SetGPIO_Bank0(currentState, 0x07);
                }
            }
        }

        /// <summary>
        /// Raises the flash output with charging and both LEDs on, then drops it in finally and
        /// restores the previous LED enables. Charging stays on afterwards.
        /// </summary>
        public void PerformFlash()
        {
            var left
                = IlluminationLeftEnable;

            var right
                = IlluminationRightEnable;

            try
            {
                IlluminationCharge
                    = true;

                IlluminationLeftEnable
                    = true;

                IlluminationRightEnable
                    = true;

                IlluminationFlash
                    = true;
            }
            finally
            {
                IlluminationFlash = false;
                IlluminationLeftEnable = left;
                IlluminationRightEnable = right;
            }
        }

        /// <summary>
        /// Returns 0 when there is no driver object; otherwise the driver reports the count.
        /// </summary>
        public int GetNumberOfCameras()
        {
            if (driver == null)
            {
                return 0;
            }

            return driver.GetNumberOfCameras();
        }

        /// <summary>
        /// Builds the laser bit mask from the three flags; for example laser1 and laser3 give 0x05.
        /// </summary>
        public void ShowLasers(bool laser1, bool laser2, bool laser3)
        {
            var newValue = 0;
            newValue |= (laser1 ? Laser1 : 0);
            newValue |= (laser2 ? Laser2 : 0);
            newValue |= (laser3 ? Laser3 : 0);
            Lasers = (byte)newValue;
        }

        #region Silhouette GPIO

        // Laser Driver 1       Laser1       Bank0 Mask 0x1
        // Laser Driver 2       Laser2       Bank0 Mask 0x2
        // Laser Driver 3       Laser3       Bank0 Mask 0x4
        // Flash right LED      LEDRight     Bank0 Mask 0x8
        // Flash left LED       LEDLeft      Bank0 Mask 0x10
        // Torch (front of slm) Torch        Bank0 Mask 0x20
        // Flash full           Flash        external trigger function

        // Supercap charge      SupercapCharge Bank0 Mask 0x80

        // Supercap low         SupercapLow  HARDWIRED TO GPB7

        // Buzzer               Buzzer       Bank1 Mask 0x1

        private byte Lasers
        {
            // Returns only bits 0 to 2 of bank 0, so other outputs on the bank do not show up.
            get
            {
                return GetGPIO_Bank0(Laser1 | Laser2 | Laser3);
            }

            // Reads the current laser bits once, then applies bits 0, 1 and 2 in turn. With
            // current bits 0b101 and value 0b010 every bit changes, giving three writes: 0b100,
            // 0b110 and 0b010.
            set
            {
                var lasers = GetGPIO_Bank0(Laser1 | Laser2 | Laser3);
                ConditionallySetLaser(ref lasers, value, 0);
                ConditionallySetLaser(ref lasers, value, 1);
                ConditionallySetLaser(ref lasers, value, 2);
            }
        }

        /// <summary>
        /// Sets the left LED before the right one, each through its own read-modify-write on bank
        /// 0.
        /// </summary>
        public void ShowLeds(bool leftLed, bool rightLed)
        {
            IlluminationLeftEnable = leftLed;
            IlluminationRightEnable = rightLed;
        }

        /// <summary>
        /// Each getter compares the masked bits with the full mask, so it is true only while that
        /// output bit is set.
        /// </summary>
        private bool IlluminationRightEnable
        {
            get
            {
                return (GetGPIO_Bank0(LED2_EN_GPIOMask) == LED2_EN_GPIOMask);
            }
            set
            {
                SetGPIO_Bank0(value, LED2_EN_GPIOMask);
            }
        }

        private bool IlluminationLeftEnable
        {
            get
            {
                return (GetGPIO_Bank0(LED1_EN_GPIOMask) == LED1_EN_GPIOMask);
            }
            set
            {
                SetGPIO_Bank0(value, LED1_EN_GPIOMask);
            }
        }

        private bool IlluminationCharge
        {
            get
            {
                return (GetGPIO_Bank0(SUPERCAP_CHG_EN_GPIOMask) == SUPERCAP_CHG_EN_GPIOMask);
            }
            set
            {
                SetGPIO_Bank0(value, SUPERCAP_CHG_EN_GPIOMask);
            }
        }

        private bool IlluminationTorch
        {
            get
            {
                return (GetGPIO_Bank0(TorchGPIOMask) == TorchGPIOMask);
            }
            set
            {
                SetGPIO_Bank0(value, TorchGPIOMask);
            }
        }

        private bool SuperCapCharged
        {
            get
            {
                // A GET_IO result of 0 maps to charged.
                var res = (int)driver.SetIO((int)uEye.IOCmd.GET_IO);
                return (res == 0);
            }
        }

        private bool Buzzer
        {
            get
            {
                return (GetGPIO_Bank1(BuzzerGPIOMask) == BuzzerGPIOMask);
            }
            set
            {
                SetGPIO_Bank1(value, BuzzerGPIOMask);
            }
        }


        /// <summary>
        /// The flash uses the flash-strobe output on IO port 1, not the expander. On means
        /// constant-high mode, and off means the strobe mode is switched off.
        /// </summary>
        private bool IlluminationFlash
        {
            get
            {
               var state = (int)driver.SetFlashStrobe((int)uEye.FlashCmd.FLASH_MODE_GET_MODE, (int)uEye.FlashCmd.IS_FLASH_IO_PORT_1);
                return (state == (int)uEye.FlashCmd.FLASH_MODE_CONSTANT_HI);
            }

            set
            {
                driver.SetFlashStrobe(value ? (int)uEye.FlashCmd.FLASH_MODE_CONSTANT_HI : (int)uEye.FlashCmd.FLASH_MODE_OFF, (int)uEye.FlashCmd.IS_FLASH_IO_PORT_1);
            }
        }
#endregion


        private void CheckResult(uEye.Error ret)
        {
            // Every driver result goes through here, so the ignoreErrors flag set during Close
            // reaches the driver's check.
            driver.CheckResult(ret, ignoreErrors);
        }

        private void LoadCalibration()
        {
            try
            {
                // Any exception while reading calibration leaves calibrationRecord null instead of
                // failing Open.
                this.calibrationRecord = (CalibrationRecord_Star)this.Calibration;
            }
            catch
            {
                this.calibrationRecord = null;
            }
        }

        /// <summary>
        /// Switches the driver to DIB display mode and RGB24 colour, matching the 24-bit buffers
        /// allocated throughout this class. The capture and tool methods call it after stopping
        /// preview.
        /// </summary>
        unsafe private void SetupImageCapture()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            long time = sw.ElapsedMilliseconds;

            time = sw.ElapsedMilliseconds;

            // acquiring is done into memory buffers, not to a window
            uEye.Error ret = driver.SetDisplayMode(uEye.DISPLAY_MODE_DIB);

            CheckResult(ret);

            time = sw.ElapsedMilliseconds;

            ret = driver.SetColorMode(uEye.IS_SET_CM_RGB24);

            CheckResult(ret);
        }

        /// <summary>
        /// Allocates a 24-bit driver buffer and makes it the active capture target, so the next
        /// FreezeVideo fills it. The caller owns the result and frees it with FreeImageMem.
        /// </summary>
        private UEYEIMAGE SetImageMem(int width, int height)
        {
            UEYEIMAGE ueyeImage = new UEYEIMAGE();

            uEye.Error result = driver.AllocImageMem(width, height, 24, ref ueyeImage.pMemory, ref ueyeImage.MemID);
            CheckResult(result);
            result = driver.SetImageMem(ueyeImage.pMemory, ueyeImage.MemID);
            CheckResult(result);

            return ueyeImage;
        }

        /// <summary>
        /// Frees the buffer and zeroes pMemory and MemID in the record.
        /// </summary>
        private void FreeImageMem(UEYEIMAGE imageMem)
        {
            uEye.Error result = driver.FreeImageMem(imageMem.pMemory, imageMem.MemID);
            CheckResult(result);

            imageMem.pMemory = IntPtr.Zero;
            imageMem.MemID = 0;
        }

        /// <summary>
        /// Searches for a laser gain with all three lasers on and exposure fixed at
        /// AE_laser_exposure, using the red channel of a small frame copied from uEyeImage. Up to 6
        /// completed iterations, and at most 3 failed captures, adjust the master gain. The result
        /// is boosted 1.2x and stored with the exposure in laserGain and laserExposure.
        /// </summary>
        private unsafe void GetLaserFrameAE(UEYEIMAGE uEyeImage, double gamma)
        {
            int n_it = 0, h_curr, h_next = 0, gain;
            uEye.Error err;
            int iter_max = 6, gain_lower, gain_upper;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            log.InfoFormat("[LAE] Begin laser AE");

            // Inquiring the gain factor for settings 0 and 100 gives the lowest and highest master
            // gain factors. Factors are in hundredths, which is why the logs divide by 100.
            gain_lower = (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_GAIN, 0);
            gain_upper = (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_GAIN, 100);

            // im1 is W/8 x H/8. That matches the 2x subsampling and centred W/8 x H/8 AOI that
            // GetTextureFrameAE_Manual leaves set, and CaptureSDR runs that method just before
            // this one.
            Frame im1 = new Frame(sensorSize.Width / 4 / 2, sensorSize.Height / 4 / 2);

            int xOffsetAOI = 0;
            int yOffsetAOI = 0;
            int widthAOI = im1.Image.Width;
            int heightAOI = im1.Image.Height;

            xOffsetAOI = sensorSize.Width / 2 / 2 - sensorSize.Width / 4 / 2 / 2;
            yOffsetAOI = sensorSize.Height / 2 / 2 - sensorSize.Height / 4 / 2 / 2;

            driver.SetGamma(Convert.ToInt32(gamma * 100));
            IlluminationTorch = false;
            driver.SetEdgeEnhancement(laser_EdgeEnhancement);

            driver.SetExposure(AE_laser_exposure);

            h_curr = gain_lower;
            // The search starts at the lowest gain, so the first step can only raise gain unless
            // the frame is already saturated.
            driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_SET_MASTER_GAIN, h_curr);

            log.DebugFormat("  Laser parameters: gamma={0:0.00}, edge={1}, gainseed={2}", gamma, laser_EdgeEnhancement.ToString(), h_curr);

            Lasers = (byte)(Laser1 | Laser2 | Laser3);

            byte redMax = 0;
            int n_try = 0;
            var done = false;
            // A failed FreezeVideo increments n_try and retries without changing gain; three
            // failures end the loop.
            while (!done & n_try < 3)
            {
                err = driver.FreezeVideo(1);

                if (err != uEye.Error.IS_SUCCESS)
                {
                    n_try++;
                    continue;
                }

                // The frame is copied out of the active driver buffer into im1 before it is
                // analysed.
                driver.CopyImageMem(uEyeImage.pMemory, uEyeImage.MemID, im1.Image.Buffer);

                var image = im1.Image;

                var columnMaxima = new List<byte>(image.Width);

                // for each column in the image, find the brightest pixel
                for (int x = 0; x < image.Width; x++)
                {
                    byte max = 0;

                    for (int y = 0; y != image.Height; y++)
                    {
                        byte val = image[y][x].r;
                        if (val > max) max = val;
                    }

                    columnMaxima.Add(max);
                }

                // sort the column maxima brightnesses to find at what brightness is the
                // the 90th percentile brightnes of a column. We restrict our attention
                // to this percentile to avoid specular reflections from the lasers
                // distorting our calibration.
                columnMaxima.Sort();

                // The index is round(Count*0.9), so with 100 columns the value at index 90 of the
                // sorted maxima is used.
                redMax = columnMaxima[Convert.ToInt32(Math.Round(columnMaxima.Count * uEyeScanner5MP.AE_laser_max_percentile))];

                // A zero percentile is treated as 128 so the log in the gain formula stays finite.
                if (redMax == 0) redMax = 128;

                h_next = h_curr;

                // At saturation (255) nothing can be done at minimum gain, so the loop ends;
                // otherwise gain drops to a quarter.
                if (redMax == 0xFF)
                {
                    if (h_curr == gain_lower)
                    {
                        log.DebugFormat("  Laser AE iteration #{0} redMax {1} currentGain: {2:0.00} Saturated -> break out of laser AE loop", n_it, redMax, h_curr / 100.0);
                        break;
                    }
                    h_next = h_curr / 4;
                }
                else if (redMax < AE_laser_threshold)
                {
                    if (h_curr == gain_upper)
                    {
                        log.DebugFormat("  Laser AE iteration #{0} redMax {1} currentGain: {2:0.00}.  No more gain left -> break out of laser AE loop", n_it, redMax, h_curr / 100.0);
                        break;
                    }

                    // Gain scales by (250/redMax)^gamma, capped at 4 times the current gain. With
                    // the gamma of 1.0 that CaptureSDR passes, a gain of 100 and a redMax of 50
                    // give 500, capped to 400. Values from 200 to 254 leave the gain unchanged.
                    h_next = (int)Math.Round(h_curr * Math.Exp(gamma * (Math.Log(uEyeScanner5MP.AE_laser_targetRedMax) - Math.Log(redMax))));
                    h_next = Math.Min(h_next, h_curr * AE_laser_maxGainIncFactor);
                }

                // The gain is clamped to the inquired range and then read back, so h_curr tracks
                // what the camera actually accepted.
                h_next = Math.Min(gain_upper, Math.Max(gain_lower, h_next));
                driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_SET_MASTER_GAIN, h_next);

                gain = (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER);

                log.DebugFormat("  Laser AE iteration #{0} redMax {1} initialGain: {2:0.00} targetGain: {3:0.00} newGain: {4:0.00}", n_it, redMax, h_curr / 100.0, h_next / 100.0, gain / 100.0);

                h_curr = gain;
                n_it++;

                // Stops when the percentile maximum lies between 200 and 254, or after 6 completed
                // iterations.
                done = (redMax >= uEyeScanner5MP.AE_laser_threshold) && (redMax < 255) || (n_it == iter_max);
            }


            // Lasers go off once the search ends; the capture code switches each one on again as
            // needed.
            Lasers = 0;

            // The final gain is 1.2 times the found gain, so 400 becomes 480. The exception is a
            // frame still saturated at minimum gain, which keeps the minimum.
            if ((h_curr == gain_lower) && (redMax == 255))
            {
                h_next = h_curr;
            }
            else
            {
                h_next = (int)Math.Round(uEyeScanner5MP.AE_laser_boostFactor * h_curr);
            }

            h_next = Math.Min(gain_upper, Math.Max(gain_lower, h_next));
            driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_SET_MASTER_GAIN, h_next);

            laserGain = (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER);

            driver.GetExposure(ref laserExposure);

            log.InfoFormat("  Laser AE Final - Exp: {0:0.000} ms targetGain: {1:0.00} actualGain: {2:0.00} Duration: {3} ms", laserExposure, h_next / 100.0, laserGain / 100.0, sw.ElapsedMilliseconds);

        }

        /// <summary>
        /// Texture AE that lets the camera's automatic gain run. It sets a W/8 x H/8 AOI centred on
        /// (W/4, H/4), a mains-derived exposure and gain 5, and enables auto gain. It fires the
        /// flash over three frames, then disables auto gain and auto shutter and keeps the
        /// resulting master gain in textureGain.
        /// </summary>
        private void GetTextureFrameAE_AutoIDS()
        {
            uEye.Error err = uEye.Error.IS_SUCCESS;
            double dummy = double.NaN;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            log.DebugFormat("  Begin texture AE");

            Lasers = 0;

            int textureWidth = sensorSize.Width / 8;
            int textureHeight = sensorSize.Height / 8;

            IS_RECT aoi = new IS_RECT();
            aoi.X = (sensorSize.Width / 4 - textureWidth / 2);
            aoi.Y = (sensorSize.Height / 4 - textureHeight / 2);
            aoi.Width = textureWidth;
            aoi.Height = textureHeight;
            driver.SetAOI(aoi);

            switch (powerFrequency)
            {
                case 50:
                    textureExposure = 10.0;
                    break;
                default:
                    textureExposure = 8.333333333333334;
                    break;
            }

            double actualExposure = 0;
            driver.SetExposure(textureExposure);
            driver.GetExposure(ref actualExposure);
            driver.SetHardwareGain(5, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);
            var AE_enable = 1.0;
            err = driver.SetAutoParameter((int)uEye.AutoParamCmd.IS_SET_ENABLE_AUTO_GAIN, ref AE_enable, ref dummy);
            CheckResult(err);

            int g = (int)driver.SetHardwareGain((int)uEye.GetGains.IS_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);

            log.DebugFormat("  Texture AE initial conditions - Exp: {0:0.000} ms, Gain: {1:0.00} (AE local timer: {2} ms)", actualExposure, (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_GAIN, g) / 100.0, sw.ElapsedMilliseconds);

            IlluminationTorch = false;

            // The flash stays raised across all three frames so the automatic gain adjusts to
            // flash-lit images.
            IlluminationFlash = true;

            for (var n_it = 0; n_it < 3; n_it++)
            {
                err = driver.FreezeVideo(1);
            }
            IlluminationFlash = false;

            AE_enable = 0;
            driver.SetAutoParameter((int)uEye.AutoParamCmd.IS_SET_ENABLE_AUTO_GAIN, ref AE_enable, ref dummy);
            driver.SetAutoParameter((int)uEye.AutoParamCmd.IS_SET_ENABLE_AUTO_SHUTTER, ref AE_enable, ref dummy);
            textureGain = (int)driver.SetHardwareGain((int)uEye.GetGains.IS_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);
            log.DebugFormat("  Texture AE Final settings - Exp: {0:0.000} ms, Gain: {1:0.00} Duration: {2} ms", textureExposure, (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_GAIN, textureGain) / 100.0, sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Texture AE by calculation. With lasers and torch off, a fixed mains-derived exposure, 2x
        /// subsampling and a small centred AOI, it flashes, captures and measures the average
        /// intensity, then scales the master gain toward AETextureTargetAvgIntensity. It stops
        /// after three attempts, counting both iterations and failed captures, stores
        /// textureExposure and textureGain, and restores currentPixelClock.
        /// </summary>
        private unsafe void GetTextureFrameAE_Manual(UEYEIMAGE uEyeImage, double gamma)
        {
            int n_it_max = 3;

            int gain_prev = -1;
            uEye.Error err;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            log.DebugFormat("  Begin texture AE  *** MANUAL CALCULATION ***");

            int gain_lower = (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_GAIN, 0);
            int gain_upper = (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_GAIN, 100);

            Lasers = 0;

            IlluminationTorch = false;

            driver.SetEdgeEnhancement(texture_EdgeEnhancement);

            err = driver.SetPixelClock(AE_texture_clock);

            CheckResult(err);

            // Gain starts at hardware setting 5 and is read back as a factor, which is the base
            // for the first scaling step.
            driver.SetHardwareGain(5, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);
            gain_prev = (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER);

            switch (powerFrequency)
            {
                case 50:
                    textureExposure = 10f;
                    break;
                default:
                    textureExposure = 8.333333333333334;
                    break;
            }

            double actualExposure = 0;
            driver.SetExposure(textureExposure);
            driver.GetExposure(ref actualExposure);
            // Starting at the low gain as usual; optimal gain is decided via Exposure changes only 
            int gain = (int)driver.SetHardwareGain((int)uEye.GetGains.IS_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);

            log.DebugFormat("  Texture AE initial conditions - Exp: {0:0.000} ms, Gain: {1:0.00} (AE local timer: {2} ms)", actualExposure, (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_GAIN, gain) / 100.0, sw.ElapsedMilliseconds);

            err = driver.SetSubSampling(uEye.SUBSAMPLING_2X_VERTICAL + uEye.SUBSAMPLING_2X_HORIZONTAL);
            // With 2x subsampling the AOI is set in half-size coordinates: width W/8, centred
            // within W/2. For W=2000 that is a width of 250 at X offset (1000-250)/2 = 375.
            var width_ctr = sensorSize.Width / 4 / 2;
            var height_ctr = sensorSize.Height / 4 / 2;
            int x_off_ctr = (sensorSize.Width / 2 - width_ctr) / 2;
            int y_off_ctr = (sensorSize.Height / 2 - height_ctr) / 2;
            IS_RECT aoi = new IS_RECT();
            aoi.X = x_off_ctr;
            aoi.Y = y_off_ctr;
            aoi.Width = width_ctr;
            aoi.Height = height_ctr;
            driver.SetAOI(aoi);
            Frame im1 = new Frame(width_ctr, height_ctr);

            var n_try = 0;
            var n_it = 0;
            var done = false;

            while (!done & n_try < 3)
            {

                int t1 = (int)sw.ElapsedMilliseconds;

                // The flash is on only around the capture. The IlluminationFlash=false after the
                // loop also covers leaving the loop right after a failed capture.
                IlluminationFlash = true;
                err = driver.FreezeVideo(1);

                if (err != uEye.Error.IS_SUCCESS)
                {
                    n_try++;
                    continue;
                }

                IlluminationFlash = false;

                int t2 = (int)sw.ElapsedMilliseconds - t1;

                double actualIntensity = 0;

                driver.CopyImageMem(uEyeImage.pMemory, uEyeImage.MemID, im1.Image.Buffer);

                for (var y = 0; y < im1.Image.Height; y++)
                {
                    for (var x = 0; x < im1.Image.Width; x++)
                    {
                        // Each pixel contributes the mean of its r, g and b values, and the total
                        // is then divided by the pixel count.
                        actualIntensity += ((double)im1.Image[y][x].r + (double)im1.Image[y][x].g + (double)im1.Image[y][x].b) / 3;
                    }
                }
                actualIntensity = actualIntensity / (im1.Image.Height * im1.Image.Width);

                // Gain scales by (110/I)^gamma. With the gamma of 1.6 from CaptureSDR, a gain of
                // 100 and a measured intensity of 55 give 100*2^1.6, about 303, which is then
                // clamped to the gain range.
                int gain_update_max = (int)Math.Round(gain_prev * Math.Exp(gamma * (Math.Log(AETextureTargetAvgIntensity) - Math.Log(actualIntensity))));
                gain_update_max = Math.Min(gain_upper, Math.Max(gain_lower, gain_update_max));

                driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_SET_MASTER_GAIN, gain_update_max);

                gain = (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER);


                log.InfoFormat("  Texture AE manual iteration #{0} currentIntensity {1:0.0} targetIntensity {2:0.0} initialGain: {3:0.00} targetGain: {4:0.00} newGain: {5:0.00} (AE local timer: {6} ms)", n_it, actualIntensity, AETextureTargetAvgIntensity, gain_prev / 100.0, gain_update_max / 100.0, gain / 100.0, sw.ElapsedMilliseconds);

                gain_prev = gain;

                n_it++;
                // n_it + n_try counts every attempt, so three attempts in total end the loop
                // whatever mix of successes and failures they were.
                done = ((n_it + n_try) >= n_it_max);
            }

            IlluminationFlash = false;

            driver.GetExposure(ref textureExposure);
            textureGain = (int)driver.SetHardwareGain((int)uEye.GetGains.IS_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);
            // The pixel clock goes back to currentPixelClock, which AE_texture_clock did not
            // overwrite.
            err = driver.SetPixelClock(currentPixelClock);
            CheckResult(err);
            log.InfoFormat("  Texture AE manual final settings - Target: {0}, Exp: {1:0.000} ms, Gain: {2:0.00} Duration: {3} ms", AETextureTargetAvgIntensity, textureExposure, (int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_GAIN, textureGain) / 100.0, sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Stores the current master gain as previewGain.
        /// </summary>
        private void SavePreviewSettings()
        {
            previewGain = (int)driver.SetHardwareGain((int)uEye.GetGains.IS_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);
        }

        /// <summary>
        /// Captures a complete scan. After texture and laser AE it takes three single-laser frames
        /// decimated 5x, one all-laser frame decimated 2x, three full-resolution single-laser zoom
        /// frames around the calibrated laser intersection, and a full-resolution flash texture
        /// frame. Images stay in driver buffers until every capture is done, then are copied out
        /// and bundled with calibrationRecord into an SDR_CompositeAllStar. finally frees the
        /// buffers, disposes the frames if no SDR was built, and returns to preview, reopening the
        /// camera if that fails.
        /// </summary>
        public override ScanDataRecord.SDR CaptureSDR()
        {
            // Set to true here, so the branch that captures a separate texture zoom frame is
            // skipped and the texture zoom is cut from the full texture frame instead.
            var use_fixed_exposure = true;
            bool isAborted = false;

            bool useMirroredScannerBarLimits = false;
            Rectangle scannerBarLocations = new Rectangle();

            int zoomFactor = 8;
            int SubSamplingSize = 1;
            int decimationFactor = 5;

            ScanDataRecord.SDR_CompositeAllStar sdr = null;
            // Every capture starts from the configured default base clock.
            basePixelClock = defaultBasePixelClock;

            ScanDataRecord.Frame textureFrame = null;
            ScanDataRecord.Frame laser1Frame = null;
            ScanDataRecord.Frame laser2Frame = null;
            ScanDataRecord.Frame laser3Frame = null;
            ScanDataRecord.Frame laser123Frame = null;
            ScanDataRecord.Frame laser1ZoomFrame = null;
            ScanDataRecord.Frame laser2ZoomFrame = null;
            ScanDataRecord.Frame laser3ZoomFrame = null;
            ScanDataRecord.Frame textureZoomFrame = null;

            UEYEIMAGE uEyeImage_laser_AF = null;
            UEYEIMAGE uEyeImage_textureTest = null;
            UEYEIMAGE uEyeImage_laser_preview = null;
            UEYEIMAGE uEyeImage_laser1 = null;
            UEYEIMAGE uEyeImage_laser2 = null;
            UEYEIMAGE uEyeImage_laser3 = null;
            UEYEIMAGE uEyeImage_laser123 = null;
            UEYEIMAGE uEyeImage_laser1Zoom = null;
            UEYEIMAGE uEyeImage_laser2Zoom = null;
            UEYEIMAGE uEyeImage_laser3Zoom = null;
            UEYEIMAGE uEyeImage_textureZoom = null;

            try
            {
                Galtetec.Geometry.vector center;
                int center_x, center_y;

                var stopwatch = new Stopwatch();
                stopwatch.Start();

                log.Debug("Starting Image Capture");

                // Gamma and the RGB gains are read once, in hundredths, and divided by 100. They
                // are recorded in every frame's metadata.
                double vendor_gamma = ((int)driver.SetGamma(uEye.IS_GET_GAMMA)) / 100.0;

                // get the present gain information.
                double masterGain = ((int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_GET_MASTER_GAIN, 0)) / 100.0;
                double redGain = ((int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_RGB_RED, 0)) / 100.0;
                double greenGain = ((int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_RGB_GREEN, 0)) / 100.0;
                double blueGain = ((int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_RGB_BLUE, 0)) / 100.0;

                double dtAETexture, dtAELaser;

                int currentConversionMethod = -1, demosaicFilterMode = -1, demosaicColorMode = -1;
                driver.GetColorConverter((int)driver.SetColorMode(uEye.IS_GET_COLOR_MODE), ref currentConversionMethod, ref demosaicFilterMode, ref demosaicColorMode);
                // DeBayerLength is 3 for the software 3x3 converter and 5 for any other conversion
                // method.
                int deBayerLength = (currentConversionMethod == (int)uEye.DemosaicFilter.IS_CONV_MODE_SOFTWARE_3X3) ? 3 : 5;

                // 5MP image sizes of the images being captured
                Size cameraFrameSize = new Size((sensorSize.Width / decimationFactor), (sensorSize.Height / decimationFactor));
                // Single-laser frames are W/5 x H/5 to match 5x subsampling; the all-laser frame
                // is W/2 x H/2 with 2x subsampling; zoom frames are W/8 x H/8, and SubSamplingSize
                // 1 selects no subsampling.
                int laserSubSampling = uEye.SUBSAMPLING_5X_VERTICAL + uEye.SUBSAMPLING_5X_HORIZONTAL;
                Size laser123FrameSize = new Size(sensorSize.Width / 2, sensorSize.Height / 2);
                int laser123SubSampling = uEye.SUBSAMPLING_2X_VERTICAL + uEye.SUBSAMPLING_2X_HORIZONTAL;
                Size laserZoomFrameSize = new Size(sensorSize.Width / zoomFactor / SubSamplingSize, sensorSize.Height / zoomFactor / SubSamplingSize);

                int zoomSubSampling = 0;
                if (SubSamplingSize == 1)
                {
                    zoomSubSampling = uEye.SUBSAMPLING_DISABLE;
                }
                else if (SubSamplingSize == 2)
                {
                    zoomSubSampling = uEye.SUBSAMPLING_2X_VERTICAL + uEye.SUBSAMPLING_2X_HORIZONTAL;
                }
                else if (SubSamplingSize == 4)
                {
                    zoomSubSampling = uEye.SUBSAMPLING_4X_VERTICAL + uEye.SUBSAMPLING_4X_HORIZONTAL;
                }

                // The texture zoom frame has the same W/8 x H/8 size as the laser zoom frames, so
                // it can be cut from the full texture at the zoom AOI.
                Size textureFrameSize = new Size(sensorSize.Width / 8, sensorSize.Height / 8);

                triggerWatcherEnabled = false;
                // The current preview master gain is stored before capture changes the gain, so it
                // can be applied again later.
                previewGain = (int)driver.SetHardwareGain((int)uEye.GetGains.IS_GET_MASTER_GAIN, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);

                StopLivePreview();
                SetupImageCapture();

                log.DebugFormat("  Finished Camera Setup - Timer: {0} ms", stopwatch.ElapsedMilliseconds);

                // The full texture frame is sensor size; its buffer receives the driver image
                // through CopyImageMem at the end.
                textureFrame = new ScanDataRecord.Frame(sensorSize.Width, sensorSize.Height);

                laser1Frame = new ScanDataRecord.Frame(cameraFrameSize.Width, cameraFrameSize.Height);
                laser2Frame = new ScanDataRecord.Frame(cameraFrameSize.Width, cameraFrameSize.Height);
                laser3Frame = new ScanDataRecord.Frame(cameraFrameSize.Width, cameraFrameSize.Height);

                laser123Frame = new ScanDataRecord.Frame(laser123FrameSize.Width, laser123FrameSize.Height);

                laser1ZoomFrame = new ScanDataRecord.Frame(laserZoomFrameSize.Width, laserZoomFrameSize.Height);
                laser2ZoomFrame = new ScanDataRecord.Frame(laserZoomFrameSize.Width, laserZoomFrameSize.Height);
                laser3ZoomFrame = new ScanDataRecord.Frame(laserZoomFrameSize.Width, laserZoomFrameSize.Height);

                textureZoomFrame = new ScanDataRecord.Frame(textureFrameSize.Width, textureFrameSize.Height);

                // Buffer for the texture AE frames. SetImageMem makes it the active target that
                // GetTextureFrameAE_Manual copies from.
                uEyeImage_laser_AF = SetImageMem(sensorSize.Width / 4 / 2, sensorSize.Height / 4 / 2);

                var t1 = stopwatch.ElapsedMilliseconds;

                Lasers = 0;

                // Texture AE runs first with lasers off. It also sets the subsampling and AOI that
                // GetLaserFrameAE relies on.
                GetTextureFrameAE_Manual(uEyeImage_laser_AF, 1.6);

                dtAETexture = (stopwatch.ElapsedMilliseconds - t1) / 1000.0;

                log.DebugFormat("  Finished Texture AE - Timer: {0} ms", stopwatch.ElapsedMilliseconds);

                // A second W/8 x H/8 buffer becomes active for the laser AE frames.
                uEyeImage_laser_preview = SetImageMem(sensorSize.Width / 4 / 2, sensorSize.Height / 4 / 2);

                t1 = stopwatch.ElapsedMilliseconds;

                // The laser frames that follow use the master gain GetLaserFrameAE leaves behind,
                // since no gain is set before them.
                GetLaserFrameAE(uEyeImage_laser_preview, 1.0);

                dtAELaser = (stopwatch.ElapsedMilliseconds - t1) / 1000.0;

                log.DebugFormat("  Finished Laser AE - Timer: {0} ms", stopwatch.ElapsedMilliseconds);
                log.DebugFormat("  Starting frame captures Timer: {0} ms", stopwatch.ElapsedMilliseconds);
                log.InfoFormat("  Pixel clock: {0} MHz", currentPixelClock);

                try
                {
                    uEye.Error err;
                    double actualExposure = 0.0;
                    bool flashEnable = false;
                    maxFrameCaptureRetries = 2;

                    // 5x subsampling with an AOI at the origin sized W/5 x H/5 for the three
                    // single-laser frames.
                    driver.SetSubSampling(laserSubSampling);

                    IS_RECT aoi = new IS_RECT();
                    aoi.X = 0;
                    aoi.Y = 0;
                    aoi.Width = sensorSize.Width / decimationFactor;
                    aoi.Height = sensorSize.Height / decimationFactor;
                    driver.SetAOI(aoi);

                    // The pixel clock changes only when the floored target differs from
                    // currentPixelClock. After a change, the laser exposure is applied again and
                    // read back into actualExposure, which each frame records as ShutterPeriod in
                    // seconds. If the clock already matched, actualExposure keeps its earlier
                    // value.
                    if (currentPixelClock != ((uint)(Math.Floor(basePixelClock * laser_disambiguation_pixel_clock_multiplier))))
                    {
                        currentPixelClock = ((uint)(Math.Floor(basePixelClock * laser_disambiguation_pixel_clock_multiplier)));
                        err = driver.SetPixelClock(currentPixelClock);
                        CheckResult(err);
                        driver.SetExposure(laserExposure);
                        driver.GetExposure(ref actualExposure);
                    }

                    // Each single-laser capture switches on exactly one laser bit before
                    // CaptureFrame allocates and fills its buffer.
                    Lasers = Laser1;
                    uEyeImage_laser1 = CaptureFrame("Laser 1", stopwatch, vendor_gamma, redGain, greenGain, blueGain, dtAELaser, deBayerLength, flashEnable, laser1Frame);

                    laser1Frame.ShutterPeriod = actualExposure / 1000.0;
                    laser1Frame.DecimationFactor = decimationFactor;
                    // These offsets give the normalised position of the first pixel's centre:
                    // 0.5/width for a frame that starts at the origin, so 0.5/400 = 0.00125.
                    laser1Frame.RoiUlhHorizontalOffset = 0.5 / (laser1Frame.Image.Width);
                    laser1Frame.RoiUlhVerticalOffset = 0.5 / (laser1Frame.Image.Height);

                    Lasers = Laser2;
                    uEyeImage_laser2 = CaptureFrame("Laser 2", stopwatch, vendor_gamma, redGain, greenGain, blueGain, dtAELaser, deBayerLength, flashEnable, laser2Frame);

                    laser2Frame.ShutterPeriod = actualExposure / 1000.0;
                    laser2Frame.DecimationFactor = decimationFactor;
                    laser2Frame.RoiUlhHorizontalOffset = 0.5 / (laser2Frame.Image.Width);
                    laser2Frame.RoiUlhVerticalOffset = 0.5 / (laser2Frame.Image.Height);

                    Lasers = Laser3;
                    uEyeImage_laser3 = CaptureFrame("Laser 3", stopwatch, vendor_gamma, redGain, greenGain, blueGain, dtAELaser, deBayerLength, flashEnable, laser3Frame);

                    laser3Frame.ShutterPeriod = actualExposure / 1000.0;
                    laser3Frame.DecimationFactor = decimationFactor;
                    laser3Frame.RoiUlhHorizontalOffset = 0.5 / (laser3Frame.Image.Width);
                    laser3Frame.RoiUlhVerticalOffset = 0.5 / (laser3Frame.Image.Height);

                    // All three lasers together, at 2x subsampling, for the combined frame.
                    Lasers = Laser1 | Laser2 | Laser3;

                    driver.SetSubSampling(laser123SubSampling);

                    maxFrameCaptureRetries = 2;

                    if (currentPixelClock != ((uint)(Math.Floor(basePixelClock * laser123_pixel_clock_multiplier))))
                    {
                        currentPixelClock = ((uint)(Math.Floor(basePixelClock * laser123_pixel_clock_multiplier)));
                        err = driver.SetPixelClock(currentPixelClock);
                        CheckResult(err);

                        driver.SetExposure(laserExposure);
                        driver.GetExposure(ref actualExposure);
                    }
                    uEyeImage_laser123 = CaptureFrame("Laser 123", stopwatch, vendor_gamma, redGain, greenGain, blueGain, dtAELaser, deBayerLength, flashEnable, laser123Frame);

                    laser123Frame.ShutterPeriod = actualExposure / 1000.0;
                    // The combined frame records a decimation of 2, matching its 2x subsampling.
                    laser123Frame.DecimationFactor = 2;
                    laser123Frame.RoiUlhHorizontalOffset = 0.5 / (laser123Frame.Image.Width);
                    laser123Frame.RoiUlhVerticalOffset = 0.5 / (laser123Frame.Image.Height);

                    int zoomFrameWidth = sensorSize.Width / SubSamplingSize;
                    int zoomFrameHeight = sensorSize.Height / SubSamplingSize;

                    // The zoom AOI is centred on the calibrated laser intersection after lens
                    // mapping. center is normalised, so its offset from 0.5 times the frame size
                    // gives a pixel shift. Example: width 2000 and zoomFactor 8 give an AOI width
                    // of 250; a center.x of 0.55 gives a shift of 100, so X = (2000-250)/2+100 =
                    // 975, rounded down below to 974.
                    center = calibrationRecord.LaserIntersectionPoint;
                    center = calibrationRecord.LensMapping(center);
                    center_x = (int)Math.Round((center.x - 0.5) * zoomFrameWidth);
                    center_y = (int)Math.Round((center.y - 0.5) * zoomFrameHeight);

                    aoi.X = ((zoomFrameWidth - zoomFrameWidth / zoomFactor) / 2) + center_x;
                    aoi.Y = ((zoomFrameHeight - zoomFrameHeight / zoomFactor) / 2) + center_y;

                    //  2x binning to avoid having single pixel columns/rows in bayer pattern
                    aoi.X = 2 * (aoi.X / 2);
                    aoi.Y = 2 * (aoi.Y / 2);
                    aoi.Width = zoomFrameWidth / zoomFactor;
                    aoi.Height = zoomFrameHeight / zoomFactor;

                    // Subsampling changes before the AOI, so the AOI is applied in full-resolution
                    // coordinates.
                    driver.SetSubSampling(zoomSubSampling);
                    err = driver.SetAOI(aoi);

                    if (currentPixelClock !=
            ((uint)Math.Floor(basePixelClock * laser_zoom_pixel_clock_multiplier))
                        )
                    {
                        currentPixelClock = ((uint)Math.Floor(basePixelClock * laser_zoom_pixel_clock_multiplier));
                        err = driver.SetPixelClock(currentPixelClock);
                        CheckResult(err);

                        driver.SetExposure(laserExposure);
                        driver.GetExposure(ref actualExposure);
                    }

                    maxFrameCaptureRetries = 2;

                    Lasers = Laser1;
                    uEyeImage_laser1Zoom = CaptureFrame("Laser 1 ZOOM", stopwatch, vendor_gamma, redGain, greenGain, blueGain, dtAELaser, deBayerLength, flashEnable, laser1ZoomFrame);

                    laser1ZoomFrame.ShutterPeriod = actualExposure / 1000.0;
                    laser1ZoomFrame.DecimationFactor = SubSamplingSize;
                    // Zoom offsets use the AOI origin; in the example above that is
                    // (974+0.5)/2000, about 0.487.
                    laser1ZoomFrame.RoiUlhHorizontalOffset = (aoi.X + 0.5) / zoomFrameWidth;
                    laser1ZoomFrame.RoiUlhVerticalOffset = (aoi.Y + 0.5) / zoomFrameHeight;

                    Lasers = Laser2;
                    uEyeImage_laser2Zoom = CaptureFrame("Laser 2 ZOOM", stopwatch, vendor_gamma, redGain, greenGain, blueGain, dtAELaser, deBayerLength, flashEnable, laser2ZoomFrame);

                    laser2ZoomFrame.ShutterPeriod = actualExposure / 1000.0;
                    laser2ZoomFrame.DecimationFactor = SubSamplingSize;
                    laser2ZoomFrame.RoiUlhHorizontalOffset = (aoi.X + 0.5) / zoomFrameWidth;
                    laser2ZoomFrame.RoiUlhVerticalOffset = (aoi.Y + 0.5) / zoomFrameHeight;

                    Lasers = Laser3;
                    uEyeImage_laser3Zoom = CaptureFrame("Laser 3 ZOOM", stopwatch, vendor_gamma, redGain, greenGain, blueGain, dtAELaser, deBayerLength, flashEnable, laser3ZoomFrame);

                    laser3ZoomFrame.ShutterPeriod = actualExposure / 1000.0;
                    laser3ZoomFrame.DecimationFactor = SubSamplingSize;
                    laser3ZoomFrame.RoiUlhHorizontalOffset = (aoi.X + 0.5) / zoomFrameWidth;
                    laser3ZoomFrame.RoiUlhVerticalOffset = (aoi.Y + 0.5) / zoomFrameHeight;

                    Lasers = 0;

                    // scannerBarLocations keeps the zoom AOI origin with a W/8 x H/8 size. It is
                    // the region later cut from the full texture frame.
                    scannerBarLocations.X = aoi.X;
                    scannerBarLocations.Y = aoi.Y;
                    scannerBarLocations.Width = sensorSize.Width / zoomFactor;
                    scannerBarLocations.Height = sensorSize.Height / zoomFactor;

                    // The texture frames switch to the texture edge enhancement and to gamma 160.
                    driver.SetEdgeEnhancement(texture_EdgeEnhancement);
                    driver.SetGamma(Convert.ToInt32(TextureGamma * 100));

                    driver.SetSubSampling(uEye.SUBSAMPLING_DISABLE);

                    // From here on, CaptureFrame raises the flash output for each capture and
                    // drops it afterwards.
                    flashEnable = true;

                    if (!use_fixed_exposure)
                    {
                        if (currentPixelClock
                            !=
          ((uint)Math.Floor(basePixelClock * texture_zoom_pixel_clock_multiplier)))
                        {
                            currentPixelClock = ((uint)Math.Floor(basePixelClock * texture_zoom_pixel_clock_multiplier));
                            err = driver.SetPixelClock(currentPixelClock);
                            CheckResult(err);
                        }

                        center = calibrationRecord.LaserIntersectionPoint;
                        center = calibrationRecord.LensMapping(center);
                        center_x = (int)Math.Round((center.x - 0.5) * zoomFrameWidth);
                        center_y = (int)Math.Round((center.y - 0.5) * zoomFrameHeight);

                        aoi.X = ((zoomFrameWidth - zoomFrameWidth / zoomFactor) / 2) + center_x;
                        aoi.Y = ((zoomFrameHeight - zoomFrameHeight / zoomFactor) / 2) + center_y;

                        //  2x binning to avoid having single pixel columns/rows in bayer pattern
                        aoi.X = 2 * (aoi.X / 2);
                        aoi.Y = 2 * (aoi.Y / 2);
                        aoi.Width = zoomFrameWidth / zoomFactor;
                        aoi.Height = zoomFrameHeight / zoomFactor;

                        driver.SetAOI(aoi);

                        driver.SetExposure(textureExposure);
                        driver.GetExposure(ref actualExposure);

                        uEyeImage_textureZoom = CaptureFrame("Texture ZOOM", stopwatch, vendor_gamma, redGain, greenGain, blueGain, dtAETexture, deBayerLength, flashEnable, textureZoomFrame);

                        textureZoomFrame.DecimationFactor = SubSamplingSize;
                        textureZoomFrame.RoiUlhHorizontalOffset = (aoi.X + 0.5) / zoomFrameWidth;
                        textureZoomFrame.RoiUlhVerticalOffset = (aoi.Y + 0.5) / zoomFrameHeight;
                    }

                    // Capture Texture Image

                    if (currentPixelClock != (uint)(Math.Floor(basePixelClock * texture_pixel_clock_multiplier)))
                    {

                        currentPixelClock = (uint)(Math.Floor(basePixelClock * texture_pixel_clock_multiplier));
                        err = driver.SetPixelClock(currentPixelClock);
                        CheckResult(err);
                    }

                    // The texture frame uses the full sensor AOI with the exposure and gain that
                    // texture AE found.
                    aoi.X = 0;
                    aoi.Y = 0;
                    aoi.Width = sensorSize.Width;
                    aoi.Height = sensorSize.Height;

                    driver.SetAOI(aoi);

                    driver.SetExposure(textureExposure);
                    driver.GetExposure(ref actualExposure);
                    driver.SetHardwareGain(textureGain, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER, uEye.IGNORE_PARAMETER);

                    // One attempt only: the first IOException throws CaptureFailedException.
                    maxFrameCaptureRetries = 1;

                    uEyeImage_textureTest = CaptureFrame("Texture", stopwatch, vendor_gamma, redGain, greenGain, blueGain, dtAETexture, deBayerLength, flashEnable, textureFrame);


                    textureFrame.ShutterPeriod = actualExposure / 1000.0;
                    textureFrame.DecimationFactor = 1;
                    textureFrame.RoiUlhHorizontalOffset = 0.5 / (textureFrame.Image.Width);
                    textureFrame.RoiUlhVerticalOffset = 0.5 / (textureFrame.Image.Height);
                }
                catch (CaptureFailedException)
                {
                    // Lasers are switched off before the capture failure reaches the outer catch
                    // and the finally block.
                    Lasers = 0;
                    throw;
                }

                // Images are copied from driver memory into the frame buffers only after every
                // capture has finished.
                OnImageCaptured();

                driver.CopyImageMem(uEyeImage_textureTest.pMemory, uEyeImage_textureTest.MemID, textureFrame.Image.Buffer);
                driver.CopyImageMem(uEyeImage_laser1.pMemory, uEyeImage_laser1.MemID, laser1Frame.Image.Buffer);
                driver.CopyImageMem(uEyeImage_laser2.pMemory, uEyeImage_laser2.MemID, laser2Frame.Image.Buffer);
                driver.CopyImageMem(uEyeImage_laser3.pMemory, uEyeImage_laser3.MemID, laser3Frame.Image.Buffer);
                driver.CopyImageMem(uEyeImage_laser123.pMemory, uEyeImage_laser123.MemID, laser123Frame.Image.Buffer);
                driver.CopyImageMem(uEyeImage_laser1Zoom.pMemory, uEyeImage_laser1Zoom.MemID, laser1ZoomFrame.Image.Buffer);
                driver.CopyImageMem(uEyeImage_laser2Zoom.pMemory, uEyeImage_laser2Zoom.MemID, laser2ZoomFrame.Image.Buffer);
                driver.CopyImageMem(uEyeImage_laser3Zoom.pMemory, uEyeImage_laser3Zoom.MemID, laser3ZoomFrame.Image.Buffer);

                if (use_fixed_exposure)
                {
                    // The texture zoom is cut from the full texture at scannerBarLocations and
                    // given the laser zoom frame's decimation and offsets, so it lines up with the
                    // laser zoom frames. Its CaptureDuration is set to -1.
                    textureZoomFrame.Image.extractROI(textureFrame.Image, scannerBarLocations);
                    textureZoomFrame.copyFrameParameters(textureFrame);
                    textureZoomFrame.DecimationFactor = laser1ZoomFrame.DecimationFactor;
                    textureZoomFrame.RoiUlhHorizontalOffset = laser1ZoomFrame.RoiUlhHorizontalOffset;
                    textureZoomFrame.RoiUlhVerticalOffset = laser1ZoomFrame.RoiUlhVerticalOffset;
                    textureZoomFrame.CaptureDuration = -1;
                }
                else
                {
                    driver.CopyImageMem(uEyeImage_textureZoom.pMemory, uEyeImage_textureZoom.MemID, textureZoomFrame.Image.Buffer);
                }


                log.DebugFormat("  All frames acquired, creating sdr - Time: {0} ms", stopwatch.ElapsedMilliseconds);

                var scannerInfo = new ScanDataRecord.ScannerInfo(calibrationRecord.ModelNumber, calibrationRecord.RevisionNumber, calibrationRecord.SerialNumber, DriverVersion.ToString());
                // The SDR takes ownership of all nine frames, which is why finally disposes them
                // only when sdr is still null.
                sdr = new ScanDataRecord.SDR_CompositeAllStar(calibrationRecord, scannerInfo, textureFrame, laser1Frame, laser2Frame, laser3Frame, laser123Frame, laser1ZoomFrame, laser2ZoomFrame, laser3ZoomFrame, textureZoomFrame, false);

                // The creation timestamp is in UTC, while each frame's CreationDate uses local
                // time.
                sdr.CreationDate = DateTime.UtcNow;
                log.InfoFormat("  SDR GUID = {0}", sdr.Guid);
                log.DebugFormat("  Laser123 : exp {0:0.000} ms, gain {1:0.00}", 1000.0 * sdr.Laser_1_2_3.ShutterPeriod, sdr.Laser_1_2_3.MasterGain);
                log.DebugFormat("  Texture  : exp {0:0.000} ms, gain {1:0.00}", 1000.0 * sdr.Texture.ShutterPeriod, sdr.Texture.MasterGain);

                log.InfoFormat("Completed Image Capture - Time: {0} ms", stopwatch.ElapsedMilliseconds);
            }
            catch (Exception error)
            {
                log.Error("Image capture failed", error);
                throw;
            }
            finally
            {
                // Each driver buffer is freed if it was allocated. The texture zoom buffer is
                // freed only when it could have been allocated, which needs use_fixed_exposure to
                // be false.
                try
                {
                    if (uEyeImage_laser_preview != null)
                        FreeImageMem(uEyeImage_laser_preview);
                    if (uEyeImage_laser_AF != null)
                        FreeImageMem(uEyeImage_laser_AF);
                    if (uEyeImage_textureTest != null)
                        FreeImageMem(uEyeImage_textureTest);
                    if (uEyeImage_laser1 != null)
                        FreeImageMem(uEyeImage_laser1);
                    if (uEyeImage_laser2 != null)
                        FreeImageMem(uEyeImage_laser2);
                    if (uEyeImage_laser3 != null)
                        FreeImageMem(uEyeImage_laser3);
                    if (uEyeImage_laser123 != null)
                        FreeImageMem(uEyeImage_laser123);
                    if (uEyeImage_laser1Zoom != null)
                        FreeImageMem(uEyeImage_laser1Zoom);
                    if (uEyeImage_laser2Zoom != null)
                        FreeImageMem(uEyeImage_laser2Zoom);
                    if (uEyeImage_laser3Zoom != null)
                        FreeImageMem(uEyeImage_laser3Zoom);
                    if (!use_fixed_exposure)
                    {
                        if (uEyeImage_textureZoom != null)
                            FreeImageMem(uEyeImage_textureZoom);
                    }

                    if (sdr is null)
                    {
                        if (textureFrame != null)
                            textureFrame.Dispose();
                        if (laser1Frame != null)
                            laser1Frame.Dispose();
                        if (laser2Frame != null)
                            laser2Frame.Dispose();
                        if (laser3Frame != null)
                            laser3Frame.Dispose();
                        if (laser123Frame != null)
                            laser123Frame.Dispose();
                        if (laser1ZoomFrame != null)
                            laser1ZoomFrame.Dispose();
                        if (laser2ZoomFrame != null)
                            laser2ZoomFrame.Dispose();
                        if (laser3ZoomFrame != null)
                            laser3ZoomFrame.Dispose();
                        if (textureZoomFrame != null)
                            textureZoomFrame.Dispose();
                    }
                    // Returning to preview also restores preview pixel clock, exposure and gain
                    // through ConfigureLivePreview.
                    StartLivePreview();
                    triggerWatcherEnabled = true;
                }
                catch (Exception ex)
                {
                    log.Error("Image capture failed to return to preview mode using existing driver handle", ex);
                    // If preview cannot be restored on the existing handle, the camera is closed
                    // and opened again. A second failure removes this scanner from the monitor
                    // instead of throwing.
                    try
                    {
                        this.Reopen();
                        this.StartLivePreview();
                        triggerWatcherEnabled = true;
                    }
                    catch (Exception ex2)
                    {
                        log.Error("Image capture failed to return to preview mode after reopening camera", ex2);
                        this.monitor.RemoveMisbehavingScanner(this);
                    }
                }
            }

            return sdr;
        }

        /// <summary>
        /// DEBUG-only: the Conditional attribute removes calls in other builds. It replaces the
        /// frames' images with PNG files from a fixed folder. A load failure is ignored, and images
        /// replaced before the failure stay replaced.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void RestoreSavedFrames(
                  ScanDataRecord.Frame textureFrame
                , ScanDataRecord.Frame laser1Frame
                , ScanDataRecord.Frame laser2Frame
                , ScanDataRecord.Frame laser3Frame
                , ScanDataRecord.Frame laser123Frame
                , ScanDataRecord.Frame laser1ZoomFrame
                , ScanDataRecord.Frame laser2ZoomFrame
                , ScanDataRecord.Frame laser3ZoomFrame
                , ScanDataRecord.Frame textureZoomFrame
                )
        {
            string path = String.Format(@"c:\tmp\");

            try
            {
                textureFrame.Image = new PixelArray(new Bitmap(path + @"textureFrame.png"));
                laser1Frame.Image = new PixelArray(new Bitmap(path + @"laser1Frame.png"));
                laser2Frame.Image = new PixelArray(new Bitmap(path + @"laser2Frame.png"));
                laser3Frame.Image = new PixelArray(new Bitmap(path + @"laser3Frame.png"));
                laser123Frame.Image = new PixelArray(new Bitmap(path + @"laser123Frame.png"));
                laser1ZoomFrame.Image = new PixelArray(new Bitmap(path + @"laser1ZoomFrame.png"));
                laser2ZoomFrame.Image = new PixelArray(new Bitmap(path + @"laser2ZoomFrame.png"));
                laser3ZoomFrame.Image = new PixelArray(new Bitmap(path + @"laser3ZoomFrame.png"));
                textureZoomFrame.Image = new PixelArray(new Bitmap(path + @"textureZoomFrame.png"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// DEBUG-only: replaces the four calibration frames' images with PNG files from the same
        /// fixed folder, ignoring any load failure.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void RestoreSavedCalibrationFrames(ScanDataRecord.Frame textureFrame, ScanDataRecord.Frame laser1Frame, ScanDataRecord.Frame laser2Frame, ScanDataRecord.Frame laser3Frame)
        {
            string path = String.Format(@"c:\tmp\");

            try
            {
                textureFrame.Image = new PixelArray(new Bitmap(path + @"cal_textureFrame.png"));
                laser1Frame.Image = new PixelArray(new Bitmap(path + @"cal_laser1Frame.png"));
                laser2Frame.Image = new PixelArray(new Bitmap(path + @"cal_laser2Frame.png"));
                laser3Frame.Image = new PixelArray(new Bitmap(path + @"cal_laser3Frame.png"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// DEBUG-only: writes each frame as a PNG and the SDR file into a folder named after the
        /// SDR Guid. IsModified is saved and put back around ToStream, so writing this debug copy
        /// leaves the flag as it was.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void SaveCapture(
                  ScanDataRecord.Frame textureFrame
                , ScanDataRecord.Frame laser1Frame
                , ScanDataRecord.Frame laser2Frame
                , ScanDataRecord.Frame laser3Frame
                , ScanDataRecord.Frame laser123Frame
                , ScanDataRecord.Frame laser1ZoomFrame
                , ScanDataRecord.Frame laser2ZoomFrame
                , ScanDataRecord.Frame laser3ZoomFrame
                , ScanDataRecord.Frame textureZoomFrame
                , ScanDataRecord.SDR_CompositeAllStar sdr
                )
        {
            string path = String.Format(@"c:\tmp\{0}", sdr.Guid);
            System.IO.Directory.CreateDirectory(path);

            var bitmap = textureFrame.Image.ToBitmap();
            bitmap.Save(path + @"\textureFrame.png", System.Drawing.Imaging.ImageFormat.Png);

            bitmap = laser1Frame.Image.ToBitmap();
            bitmap.Save(path + @"\laser1Frame.png", System.Drawing.Imaging.ImageFormat.Png);

            bitmap = laser2Frame.Image.ToBitmap();
            bitmap.Save(path + @"\laser2Frame.png", System.Drawing.Imaging.ImageFormat.Png);

            bitmap = laser3Frame.Image.ToBitmap();
            bitmap.Save(path + @"\laser3Frame.png", System.Drawing.Imaging.ImageFormat.Png);

            bitmap = laser123Frame.Image.ToBitmap();
            bitmap.Save(path + @"\laser123Frame.png", System.Drawing.Imaging.ImageFormat.Png);

            bitmap = laser1ZoomFrame.Image.ToBitmap();
            bitmap.Save(path + @"\laser1ZoomFrame.png", System.Drawing.Imaging.ImageFormat.Png);

            bitmap = laser2ZoomFrame.Image.ToBitmap();
            bitmap.Save(path + @"\laser2ZoomFrame.png", System.Drawing.Imaging.ImageFormat.Png);

            bitmap = laser3ZoomFrame.Image.ToBitmap();
            bitmap.Save(path + @"\laser3ZoomFrame.png", System.Drawing.Imaging.ImageFormat.Png);

            bitmap = textureZoomFrame.Image.ToBitmap();
            bitmap.Save(path + @"\textureZoomFrame.png", System.Drawing.Imaging.ImageFormat.Png);

            var hold = sdr.IsModified;
            sdr.ToStream(String.Format(@"{0}\{1}.sdr", path, sdr.Guid));
            sdr.IsModified = hold;
        }

        /// <summary>
        /// Retries FreezeVideo after any exception. n_try starts at 1 and the throw happens once it
        /// exceeds 30, which is after 30 failed attempts.
        /// </summary>
        private void CaptureCalibrationFrame(string frameType)
        {
            int n_try = 1;
            int maxNTries = 30;

            var done = false;

            while (!done)
            {
                try
                {
                    CheckResult(driver.FreezeVideo(1));
                    done = true;
                }
                catch (Exception error)
                {
                    log.Error("Calibration " + frameType + " frame capture error on attempt #" + n_try.ToString(), error);
                    n_try++;
                }

                if (n_try > maxNTries)
                {
                    throw new Exception("Calibration " + frameType + " frame capture FAILED");
                }
            }
        }

        /// <summary>
        /// Captures one frame into a newly allocated driver buffer sized like frame, and records
        /// capture time, duration, master gain and camera settings in frame. The image stays in
        /// driver memory; the caller copies it out with CopyImageMem and must free the returned
        /// buffer. The flash is dropped in finally whatever happens.
        /// </summary>
        uEyeScanner5MP.UEYEIMAGE CaptureFrame(string frameName,
                Stopwatch sw,
                double gamma,
                double rGain,
                double gGain,
                double bGain,
                double AEduration,
                int deBayerLength,
                bool flashEnable,
                ScanDataRecord.Frame frame)
        {
            UEYEIMAGE uEyeImage = SetImageMem(frame.Image.Width, frame.Image.Height);

            try
            {

                // The torch is always off for scan frames; flashEnable decides whether the flash
                // lights this frame.
                IlluminationTorch = false;
                IlluminationFlash = flashEnable;

                frame.CreationDate = DateTime.Now;
                // CaptureTime is the number of seconds since the capture stopwatch started.
                // CaptureDuration covers FreezeVideo including its retries.
                frame.CaptureTime = sw.ElapsedMilliseconds / 1000.0;

                CaptureFrame(frameName);

                frame.CaptureDuration = (sw.ElapsedMilliseconds / 1000.0) - frame.CaptureTime;

                // The master gain is read back after the capture, so it reflects whatever gain the
                // AE step left.
                frame.MasterGain = ((int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_GET_MASTER_GAIN, 0)) / 100.0;

                frame.LensAperture = lensAperture;
                frame.LensFocalLength = lensFocalLength;
                frame.LensFocalDistance = lensFocalDistance;
                frame.Brightness = Brightness;
                frame.Contrast = Contrast;
                frame.Saturation = 120.0;
                frame.Gamma = gamma;
                frame.RedGain = rGain;
                frame.GreenGain = gGain;
                frame.BlueGain = bGain;
                frame.PreampGain = preampGain;
                frame.EdgeEnhancement = (int)driver.SetEdgeEnhancement(uEye.IS_GET_EDGE_ENHANCEMENT);
                frame.PixelClock = currentPixelClock;
                frame.AutomaticExposureDuration = AEduration;
                frame.DeBayerLength = deBayerLength;
                frame.Exposure = exposure;
                frame.AnalogGain = analogGain;
                frame.DigitalGain = digitalGain;

                var bin = (int)driver.SetBinning(uEye.IS_GET_BINNING);
                var sub = (int)driver.SetSubSampling(uEye.IS_GET_SUBSAMPLING);

                // No decimation is recorded only when binning and subsampling are both off. When
                // subsampling is on, it wins over binning.
                if (bin == uEye.BINNING_DISABLE && sub == uEye.SUBSAMPLING_DISABLE)
                {
                    frame.DecimationType = ScanDataRecord.DecimationType.None;
                }
                else if (sub != uEye.SUBSAMPLING_DISABLE)
                {
                    frame.DecimationType = ScanDataRecord.DecimationType.SubSampling;
                }
                else
                {
                    frame.DecimationType = ScanDataRecord.DecimationType.Binning;
                }

                frame.SensorWidth = sensorSize.Width;
                frame.SensorHeight = sensorSize.Height;
                frame.InterpolationFactor = 1;

                return uEyeImage;
            }
            finally
            {
                log.InfoFormat("  {1} frame duration: {0} ms", (long)Math.Round(1000 * frame.CaptureDuration), frameName);

                IlluminationFlash = false;
            }
        }

        /// <summary>
        /// Only IOException is retried; any other exception propagates at once. The limit check
        /// runs after every attempt, so with maxFrameCaptureRetries at 2 the second IOException
        /// throws CaptureFailedException, and at 1 the first one does.
        /// </summary>
        private void CaptureFrame(string frameType)
        {
            int n_try = 0;
            var done = false;

            while (!done)
            {
                try
                {
                    uEye.Error err = driver.FreezeVideo(1);

                    CheckResult(err);

                    done = true;
                }
                catch (IOException error)
                {
                    log.DebugFormat("  {0} frame iteration #{1} capture error ({2})", frameType, n_try, error);

                    log.DebugFormat(" Base pixel clock adjusted to: {0} MHz", basePixelClock);
                    n_try++;
                }

                if (n_try >= maxFrameCaptureRetries)
                {
                    throw new CaptureFailedException(frameType + " Frame Error - Failed");
                }
            }
        }

        /// <summary>
        /// Thrown by CaptureFrame when retries run out. CaptureSDR catches it to switch the lasers
        /// off and then rethrows.
        /// </summary>
        private class CaptureFailedException : ApplicationException
        {
            public CaptureFailedException(string ex)
                : base(ex)
            { }
        }

        private System.Drawing.Size GetSensorSize()
        {
            SENSORINFO sensorinfo = new SENSORINFO();

            var ret = driver.GetSensorInfo(ref sensorinfo);

            CheckResult(ret);

            // The largest width and height the sensor reports.
            return new Size(sensorinfo.nMaxWidth, sensorinfo.nMaxHeight);
        }

        /// <summary>
        /// Fires OnTriggerPressed only on a released-to-pressed transition, so holding the trigger
        /// down fires once.
        /// </summary>
        private void CheckForTriggerPress()
        {
            var newState = this.IsTriggerPressed;

            if (!triggerPreviousState && newState)
            {
                triggerPreviousState = newState;
                OnTriggerPressed();
            }

            triggerPreviousState = newState;
        }

        /// <summary>
        /// Creates the message window and five empty buffer records. Driver memory is allocated
        /// into them later by StartLivePreview.
        /// </summary>
        private void InitializeLivePreview()
        {
            this.livePreviewMessageWindow = new LivePreviewMessageWindow(this);
            this.livePreviewImages = new UEYEIMAGE[LIVE_PREVIEW_IMAGE_COUNT];

            for (int i = 0; i < LIVE_PREVIEW_IMAGE_COUNT; i++)
            {
                this.livePreviewImages[i] = new UEYEIMAGE();
            }
        }

        /// <summary>
        /// Applies the preview settings. Lasers follow Enabled and the torch goes on; binning is
        /// off with 2x subsampling, and the pixel clock is basePixelClock*1.8 floored. It also sets
        /// colour settings, automatic IR colour correction, auto white balance, previewGain with
        /// the normalised RGB gains, auto gain, twice the mains-derived exposure, and software
        /// triggering so the timer's FreezeVideo calls produce preview frames.
        /// </summary>
        private void ConfigureLivePreview()
        {
            // Configure image capture parameters for live preview

            uEye.Error err;

            log.InfoFormat("[CLP] - Entered");

            log.DebugFormat("[CLP] -      About to set lasers");

            if (Enabled)
            {
                Lasers = (byte)(Laser1 | Laser2 | Laser3);
            }
            else
            {
                Lasers = 0;
            }

            log.DebugFormat("[CLP] -      Have set lasers");

            log.DebugFormat("[CLP] -      About to set torch");

            IlluminationTorch = true;

            log.DebugFormat("[CLP] -      Have set torch");


            log.DebugFormat("[CLP] -      About to set binning");

            err = driver.SetBinning(uEye.BINNING_DISABLE);

            CheckResult(err);

            log.DebugFormat("[CLP] -      Have set binning");


            log.DebugFormat("[CLP] -      About to set sub sampling");

            err = driver.SetSubSampling(uEye.SUBSAMPLING_2X_VERTICAL + uEye.SUBSAMPLING_2X_HORIZONTAL);
            CheckResult(err);

            log.DebugFormat("[CLP] -      Have set sub sampling");

            // Overwrites the shared currentPixelClock; a base of 20 gives 36.
            currentPixelClock = (uint)Math.Floor(basePixelClock * ae_pixel_clock_multiplier);
            err = driver.SetPixelClock(currentPixelClock);
            CheckResult(err);

            log.InfoFormat("  Setting parameters: brightness={0}, contrast={1}, saturation={2},{3}, gamma={4}, edge={5}, ir={6}",
                Brightness,
                Contrast,
                SaturationU,
                SaturationV,
                TextureGamma, preview_EdgeEnhancement, IRCorrection);

            driver.SetBrightness(Brightness);
            driver.SetContrast(Contrast);

            // 1.6*100 = 160.
            driver.SetGamma(Convert.ToInt32(TextureGamma * 100));

                driver.SetEdgeEnhancement(preview_EdgeEnhancement);

            double[] adPC = new double[] { double.NaN };
            driver.SetColorCorrection((int)uEye.CCMode.IS_CCOR_SET_IR_AUTOMATIC, ref adPC);

            driver.SetSaturation(SaturationU, SaturationV);

            log.DebugFormat("[CLP] -      About to set hardware gain");

            double dummy = 0;
            double actual1 = 0;

            // Auto white balance is switched on before the normalised RGB gains are written.
            driver.SetAutoParameter((int)uEye.AutoParamCmd.IS_SET_AUTO_WHITEBALANCE, ref dummy, ref actual1);

            log.InfoFormat("  Setting normalised RGB gains: R={0} G={1} B={2}", RedGainNorm, GreenGainNorm, BlueGainNorm);

            err = driver.SetHardwareGain(previewGain, RedGainNorm, GreenGainNorm, BlueGainNorm);

            CheckResult(err);

            // for preview we assume that after white balance initially set values will not change

            log.DebugFormat("[CLP] -      Have set hardware RGB gains");

            log.InfoFormat("  Preview white balance gains : R={0:0.00} G={1:0.00} B={2:0.00}",
                ((int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_RGB_RED, 0)) / 100.0,
                ((int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_RGB_GREEN, 0)) / 100.0,
                ((int)driver.SetHWGainFactor((int)uEye.SetHardwareGainFactor.SET_HW_GAIN_FACTOR_INQUIRE_RGB_BLUE, 0)) / 100.0);

            double AWB_offset_default = 75;
            double white_speed =2;
            driver.SetAutoParameter((int)uEye.AutoParamCmd.IS_SET_AUTO_WB_OFFSET, ref AWB_offset_default, ref actual1);
            driver.SetAutoParameter((int)uEye.AutoParamCmd.IS_SET_AUTO_WB_SPEED, ref white_speed, ref actual1);

            dummy = 1;
            // Auto gain stays on during preview, so the master gain drifts. That is why CaptureSDR
            // reads previewGain back at its start.
            driver.SetAutoParameter((int)uEye.AutoParamCmd.IS_SET_ENABLE_AUTO_GAIN, ref dummy, ref actual1);

            // Also overwrites textureExposure, which the texture AE routines set again anyway. At
            // 50 Hz the requested preview exposure is 10 * 2 = 20 ms, and the driver's actual
            // value is read back into previewExposure.
            switch (powerFrequency)
            {
                case 50:
                    textureExposure = 10f;
                    break;
                default:
                    textureExposure = 8.333333333333334;
                    break;
            }

            driver.SetExposure(textureExposure * PreviewExposureBoost);
            driver.GetExposure(ref previewExposure);

            log.InfoFormat("  Preview exposure time = {0:0.000} x {1:0.00} => {2:0.000}", textureExposure, PreviewExposureBoost, previewExposure);

            // Software trigger mode means frames arrive only when FreezeVideo is called, which
            // Timer_Tick does every fourth tick.
            driver.SetExternalTrigger((int)uEye.ExtTrigger.IS_SET_TRIGGER_SOFTWARE);

            log.InfoFormat("[CLP] - Exited");
        }

        /// <summary>
        /// Does nothing if preview is already running. Otherwise it configures the camera, rebuilds
        /// the driver sequence from five half-sensor RGB24 buffers, and registers the message
        /// window for frame events. The timer is enabled only when live preview frames are on.
        /// </summary>
        private void StartLivePreview()
        {
            if (!livePreviewEnabled)
            {
                ConfigureLivePreview();


                int width, height, depth;

                width = sensorSize.Width / 2;
                height = sensorSize.Height / 2;
                depth = 24;

                int i;
                // ClearSequence drops any earlier sequence, so only the newly allocated buffers
                // are in the ring.
                driver.ClearSequence();

                for (i = 0; i < LIVE_PREVIEW_IMAGE_COUNT; i++)
                {
                    driver.AllocImageMem(width, height, depth, ref this.livePreviewImages[i].pMemory, ref this.livePreviewImages[i].MemID);
                    driver.AddToSequence(this.livePreviewImages[i].pMemory, this.livePreviewImages[i].MemID);
                }

                // Reading Handle creates the window handle if it does not exist yet, on the
                // calling thread, and that is the thread WndProc later runs on.
                driver.EnableMessage(uEye.IS_FRAME, this.livePreviewMessageWindow.Handle);

                livePreviewEnabled = true;
                if (EnableLivePreviewFrames)
                    timer.Enabled = true;
            }

        }

        /// <summary>
        /// livePreviewEnabled is cleared first, so DrawLivePreview and the timer stop using the
        /// buffers, and then all five buffer records are freed.
        /// </summary>
        private void StopLivePreview()
        {
            this.livePreviewEnabled = false;
            if (EnableLivePreviewFrames)
                timer.Enabled = false;

            for (int i = 0; i < LIVE_PREVIEW_IMAGE_COUNT; i++)
            {
                FreeImageMem(this.livePreviewImages[i]);
            }

        }

        /// <summary>
        /// With live preview frames on, every fourth tick triggers one preview frame while preview
        /// is running, and the trigger is polled only when enabled and triggerWatcherEnabled are
        /// both set. With them off, the trigger is polled on every tick. Exceptions are swallowed
        /// so the timer keeps running.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            timerCounter++;

            try
            {
                if (this.EnableLivePreviewFrames)
                {

                    if (livePreviewEnabled && timerCounter % 4 == 0)
                    {
                        this.driver.FreezeVideo(1);
                        timerCounter = 0;
                    }

                    if (this.enabled && triggerWatcherEnabled)
                    {
                        CheckForTriggerPress();
                    }
                }
                else
                {
                    CheckForTriggerPress();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Linear search over the preview records by buffer pointer; returns null when none
        /// matches.
        /// </summary>
        private UEYEIMAGE FindPreviewImage(IntPtr pBuffer)
        {
            for (int i = 0; i < LIVE_PREVIEW_IMAGE_COUNT; i++)
            {
                if (this.livePreviewImages[i].pMemory == pBuffer)
                {
                    return this.livePreviewImages[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the newest preview frame into previewBitmap and passes it to the callback.
        /// livePreviewEnabled is cleared and isDrawingLivePreview set for the duration, so
        /// reentrant calls return at once; finally restores both.
        /// </summary>
        private void DrawLivePreview()
        {
            if (!this.livePreviewEnabled || this.isDrawingLivePreview)
                return;

            try
            {
                this.livePreviewEnabled = false;
                this.isDrawingLivePreview = true;

                if (driver.IsOpen())
                {
                    int avail = 0;
                    IntPtr activeBuf = IntPtr.Zero, lastBuf = IntPtr.Zero;

                    // lastBuf is the most recently completed buffer in the sequence, and that is
                    // the one drawn.
                    this.driver.GetActSeqBuf(ref avail, ref activeBuf, ref lastBuf);

                    if (activeBuf != IntPtr.Zero)
                    {
                        // The buffer is looked up by the last sequence pointer. It must be one
                        // of the preview buffers that StartLivePreview added.
                        UEYEIMAGE ueyeImage = FindPreviewImage(lastBuf);
                        ScanDataRecord.Frame im = null;

                        try
                        {
                            // The buffer is locked so the driver does not overwrite it during the
                            // copy, and it is unlocked in finally.
                            this.driver.LockSeqBuf(-1, lastBuf);
                            im = new ScanDataRecord.Frame(sensorSize.Width / 2, sensorSize.Height / 2);
                            this.driver.CopyImageMem(ueyeImage.pMemory, ueyeImage.MemID, im.Image.Buffer);
                        }
                        finally
                        {
                            this.driver.UnlockSeqBuf(-1, lastBuf);
                        }

                        // Errors from conversion or from the callback are swallowed, so a failing
                        // receiver does not stop preview.
                        try
                        {
                            if (im != null)
                            {
                                im.Image.ToBitmap(this.previewBitmap);
                                this.frameAvailableCallback(this.previewBitmap);
                            }
                        }
                        catch
                        {
                        }

                        // The temporary frame is disposed after its pixels have been converted
                        // into previewBitmap.
                        im.Dispose();
                    }
                }
            }
            finally
            {
                this.isDrawingLivePreview = false;
                this.livePreviewEnabled = true;
            }
        }
    }
}
