/*
 * Drives one scanner built around a uEye camera. Three lasers and the illumination outputs are
 * switched through bits of an I2C GPIO expander, and the calibration record sits in an I2C EEPROM
 * as a checksummed header followed by a serialized record. Open initialises the camera, loads
 * calibration, configures GPIO, frame rate, pixel clock and hot-pixel correction, then starts live
 * preview. A 20 ms timer and a window message drive preview frames and trigger polling. The scan,
 * calibration, focus and laser-mask routines stop preview and trigger polling, reconfigure the
 * sensor, capture with FreezeVideo, and return to preview in the same call or in a matching stop
 * call. The auto-exposure results that CaptureSDR computes are kept in fields and reapplied by
 * that same call before its captures.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Galtetec.Geometry;
using Galtetec.ImageProcessing;
using Silhouette.Common;
using Silhouette.Processing;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Scanner.uEye.IDS;

namespace Galtetec.Scanner
{
	internal class uEyeScanner : SilhouetteScanner, IuEyeScanner
	{
		#region Constants

		/// <summary>
		/// I2C device address of the EEPROM that holds the calibration header and record;
		/// ReadConfigurationData and WriteConfigurationData access it two bytes at a time, starting
		/// at address 0.
		/// </summary>
		private const int memoryI2cAddr = 0xAE;
		/// <summary>
		/// I2C device address of the GPIO expander. Register 0x02 (bank 0) drives the lasers and
		/// illumination, register 0x03 (bank 1) holds the EEPROM write-protect bit 0x10, and
		/// ConfigureGPIO writes registers 0x06 and 0x07 for polarity.
		/// </summary>
		private const int GPIOI2cAddr   = 0x40;

		// Lens properties
		private const double lensAperture      = 1.6;
		/// <summary>
		/// Together with lensAperture above, these lens values are copied unchanged into every
		/// Frame's metadata by CaptureFrame; nothing sends them to the camera.
		/// </summary>
		private const double lensFocalLength   = 8.1;
		private const double lensFocalDistance = 240;

		/// <summary>
		/// Fixed values written into every captured Frame's metadata by CaptureFrame rather than
		/// read from the camera; the -1 entries are stored as -1 and preampGain as 1.
		/// </summary>
		private const double brightness  = -1;
		private const double contrast    = -1;
		private const double saturation  = -1;
		private const int    exposure    = -1;
		private const double analogGain  = -1;
		private const double digitalGain = -1;
		private const double preampGain  =  1;

		private const int    nFactor   = 0;

		private const int AE_AOIfactor       = 4;    // Reduce live preview AOI by this amount when executing laser AE
		private const int AE_decimationFactor= 2;    // Decimate image by this amount when executing laser AE
		private const int AE_texture_clock   = 6;    // Camera pixel clock rate (in MHz) for texture accuquisition
		private const int AE_laser_clock     = 6;    // Camera pixel clock rate (in MHz) for laser AE acquisition
		private const double AE_laser_exposure = 5;  // Exposure time (in ms) for laser AE acquisition

		private const double AE_laser_boostFactor  = 1.2;  // Scale factor on final laser AE result to slightly boost laser gain
		private const double AE_laser_targetRedMax  = 250; // AE target value for max red pixel value
		private const int AE_laser_threshold   = 200;      // Threshold pixel value for use in 3d laser AE algorithm
		private const double AE_laser_gamma    = 1;        // Gamma paramater passed into the 3d laser AE algorithm

		private const int texture_EdgeEnhancement = 2;         // Edge enhancement to apply to texture images when Demo Mode is Off
		private const int laser_EdgeEnhancement   = 0;         // Edge enhancement to apply to laser images when Demo Mode is Off

		/// <summary>
		/// Number of driver buffers in the live preview ring. InitializeLivePreview creates this
		/// many slots, StartLivePreview allocates and sequences them, StopLivePreview frees them,
		/// and FindPreviewImage searches them.
		/// </summary>
		private const int LIVE_PREVIEW_IMAGE_COUNT = 5;

		// uEye driver parameter values
		private const int I2C_16BIT_DEVICE_ADDRESS         = 0x10000000;
		/// <summary>
		/// Passing IS_GET_CURRENT_VALUE to a driver Set* call makes it return the current setting;
		/// gain, colour mode, gamma, binning, subsampling and flash mode are read back this way.
		/// </summary>
		private const int IS_GET_CURRENT_VALUE             = 0x8000;
		private const int IS_IGNORE_PARAMETER              = -1;
		private const int IS_GET_TRIGGER_STATUS            = 0x8001;
		private const int IS_SET_TRIGGER_SOFTWARE          = 0x1008;
		private const int IS_SET_DM_DIB                    = 1;
		private const int IS_SET_CM_RGB24                  = 1;
		/// <summary>
		/// The gain-factor codes share numeric values with the auto-parameter codes below (0x8004
		/// appears in both groups); each code only has meaning for the driver call it is passed to.
		/// </summary>
		private const int IS_GET_MASTER_GAIN_FACTOR        = 0x8000;
		private const int IS_GET_RED_GAIN_FACTOR           = 0x8001;
		private const int IS_GET_GREEN_GAIN_FACTOR         = 0x8002;
		private const int IS_GET_BLUE_GAIN_FACTOR          = 0x8003;
		private const int IS_SET_MASTER_GAIN_FACTOR        = 0x8004;
		private const int IS_INQUIRE_MASTER_GAIN_FACTOR    = 0x800C;
		private const int IS_SET_AUTO_SHUTTER_MAX          = 0x8004;
		private const int IS_GET_AUTO_SHUTTER_MAX          = 0x8005;
		private const int IS_SET_AUTO_SPEED                = 0x8006;
		private const int IS_SET_AUTO_WB_MODE              = 0x8018;
		private const int IS_SET_ENABLE_AUTO_GAIN          = 0x8800;
		private const int IS_SET_ENABLE_AUTO_SHUTTER       = 0x8802;
		private const int IS_SET_ENABLE_AUTO_WHITEBALANCE  = 0x8804;
		private const int IS_SET_ENABLE_AUTO_FRAMERATE     = 0x8806;
		private const int IS_CCOR_ENABLE_HQ                = 4;
		private const int IS_CONV_MODE_SOFTWARE_3X3        = 2;
		private const int IS_BINNING_DISABLE               = 0;
		private const int IS_SUBSAMPLING_DISABLE           = 0;
		private const int IS_SUBSAMPLING_2X                = 3;
		private const int IS_SUBSAMPLING_4X                = 12;
		private const int IO_FLASH_MODE_CONSTANT_HIGH      = 3;
		private const int IO_FLASH_MODE_CONSTANT_LOW       = 4;
		private const int IS_HOTPIXEL_CAMERA_CORRECTION    = 2;
		private const int IS_FRAME                         = 0;
		private const int IS_UEYE_MESSAGE                  = 0x0500;

		/// <summary>
		/// Values stored in Frame.DecimationType by CaptureFrame after it reads binning and
		/// subsampling back from the driver.
		/// </summary>
		private const int DECIMATION_TYPE_NONE       = 0;
		private const int DECIMATION_TYPE_DECIMATION = 1;
		private const int DECIMATION_TYPE_BINNING    = 2;

		#endregion

		#region Member Fields

		/// <summary>
		/// Close sets this for the duration of its teardown and clears it in finally; CheckResult
		/// forwards it to the driver's own check on every call.
		/// </summary>
		private bool ignoreErrors;

		/// <summary>
		/// Offsets of the centred roiWidth x roiHeight window inside focusCaptureAoi. They are
		/// computed once by SetUpFocusTool and used by CaptureFocusToolData: with the 512x512 AOI
		/// and a 256x256 ROI, both offsets are (512-256)/2 = 128.
		/// </summary>
		private int xOffsetRoi;
		private int yOffsetRoi;
		/// <summary>
		/// Pixel count of the focus ROI used to normalise every sum in CaptureFocusToolData; 256 *
		/// 256 = 65536.
		/// </summary>
		private int n_pixels;

		/// <summary>
		/// Gain snapshot taken by SetUpFocusTool and SetUpLaserMaskTool before they reconfigure the
		/// camera.
		/// </summary>
		private int savedGain;

		/// <summary>
		/// Requested sensor area for focus-tool captures. SetUpFocusTool replaces it with the AOI
		/// the driver reports through GetAOI, and CaptureFocusToolData sizes its frame buffer from
		/// it.
		/// </summary>
		private IS_RECT focusCaptureAoi = new IS_RECT
		{
			X      = 768,
			Y      = 512,
			Width  = 512,
			Height = 512
		};

		/// <summary>
		/// Taken from settings. When true, driver results in ConfigureGPIO and the GPIO bank
		/// accessors are not passed to CheckResult.
		/// </summary>
		private bool calibratingScanner;

		/// <summary>
		/// Exposure snapshot taken by the focus and laser-mask set-up methods; NaN until one of
		/// them runs.
		/// </summary>
		private double savedExposure = Double.NaN;
		/// <summary>
		/// Pixel clock applied on Open and recorded in every captured Frame. SetUpFocusTool
		/// overwrites it with 9, and CaptureSDR resets it to defaultPixelClock clamped into
		/// [minPixelClock, maxPixelClock].
		/// </summary>
		private uint   currentPixelClock;
		private uint   savedPixelClock;
		/// <summary>
		/// Range read from the camera by GetMinMaxPixelClock during Open; CaptureSDR clamps the
		/// default clock into it.
		/// </summary>
		private uint   minPixelClock;
		/// <summary>
		/// Starts at int.MaxValue, so a clamp made before GetMinMaxPixelClock has run leaves the
		/// upper end unrestricted.
		/// </summary>
		private uint   maxPixelClock = (uint)int.MaxValue;
		private readonly uint defaultPixelClock;

		/// <summary>
		/// Chooses in Open between enabling camera hot-pixel correction and disabling it.
		/// </summary>
		private bool correctHotPixels;

		/// <summary>
		/// Owner that is told through RemoveMisbehavingScanner when Open fails, or when CaptureSDR
		/// cannot return to preview even after Reopen.
		/// </summary>
		private uEyeScannerMonitor monitor;
		/// <summary>
		/// Receives previewBitmap from DrawLivePreview. Close sets it to null, so Reopen captures
		/// it first and hands it to the new Open.
		/// </summary>
		private Action<Bitmap> frameAvailableCallback;

		/// <summary>
		/// Size of the focus-tool analysis window. The taper arrays below start empty and are
		/// filled by SetUpFocusTool.
		/// </summary>
		private int roiHeight = 256;
		private int roiWidth = 256;
		private double[] horizontal_window = new double[0];
		private double[] vertical_window = new double[0];

		/// <summary>
		/// Half-sensor-size bitmap created in Open and refilled for every preview frame; the
		/// callback receives the same instance each time, and its contents are overwritten by the
		/// next frame.
		/// </summary>
		private Bitmap previewBitmap;
		/// <summary>
		/// Backs Enabled. While preview frames are enabled, Timer_Tick polls the trigger only when
		/// this is true, and ConfigureLivePreview lights the lasers only when it is true.
		/// </summary>
		private bool enabled        = true;
		/// <summary>
		/// Cleared by the capture and tool set-up routines while they reconfigure the camera and
		/// set again when they finish. Timer_Tick honours it only when live preview frames are
		/// enabled.
		/// </summary>
		private bool triggerWatcherEnabled;
		/// <summary>
		/// True while the preview buffers are allocated and sequenced. DrawLivePreview also clears
		/// it for the length of a draw and sets it again in finally.
		/// </summary>
		private bool livePreviewEnabled;
		/// <summary>
		/// Counts 20 ms timer ticks; every fourth tick issues a preview FreezeVideo, so a preview
		/// capture is requested about every 80 ms.
		/// </summary>
		private int timerCounter;
		/// <summary>
		/// Last trigger reading. It starts true, so a trigger already held at start-up raises
		/// OnTriggerPressed only after it has been released and pressed again.
		/// </summary>
		private bool triggerPreviousState;

		// Fields populated when opened
		private uEye driver = new uEye();
		/// <summary>
		/// Changed only through SetPresent and reported by Present.
		/// </summary>
		private bool present;


		/// <summary>
		/// Loaded by LoadCalibration during Open and null when reading, checking or deserialising
		/// throws. CaptureSDR reads the laser intersection point, the lens mapping and the scanner
		/// info from it.
		/// </summary>
		private CalibrationRecord_Star calibrationRecord;

		// Fields to save and restore camera settings for live preview
		private double  laserExposure   = Double.NaN;
		/// <summary>
		/// previewExposure and previewGain are saved by SavePreviewSettings before a scan and
		/// reapplied by RestorePreviewSettings and after captures. laserExposure comes from
		/// GetLaserFrameAE and textureExposure from GetTextureFrameAE, and CaptureSDR applies them
		/// before its laser and texture captures.
		/// </summary>
		private double  previewExposure = Double.NaN;
		private double  textureExposure = Double.NaN;

		/// <summary>
		/// Full sensor resolution read in Open. Preview, scan and auto-exposure buffer and AOI
		/// sizes are derived from it, so it must be set before live preview starts.
		/// </summary>
		private Size sensorSize;
		
		/// <summary>
		/// laserGain is a master gain factor in which 100 logs as 1.00. previewGain and textureGain
		/// are hardware gain values, which RestorePreviewSettings accepts only within 0 to 100.
		/// </summary>
		private int laserGain;
		private int previewGain;
		private int textureGain;

		/// <summary>
		/// Fixed size of the single buffer that CaptureLaserMaskToolData allocates for its capture.
		/// </summary>
		private int laserMaskCaptureWidth  = 512;
		private int laserMaskCaptureHeight = 384;

		/// <summary>
		/// 20 ms timer driving Timer_Tick. The constructor enables it at once when live preview is
		/// disabled; otherwise StartLivePreview enables it and StopLivePreview disables it.
		/// </summary>
		private Timer timer;

		private int maxFrameCaptureRetries = -1;

		/// <summary>
		/// Control whose window handle StartLivePreview registers for frame messages; created by
		/// InitializeLivePreview and dropped by Close.
		/// </summary>
		private LivePreviewMessageWindow livePreviewMessageWindow;
		/// <summary>
		/// True while DrawLivePreview runs. Both DrawLivePreview and the message handler check it,
		/// so frame messages that arrive during a draw are dropped.
		/// </summary>
		private bool isDrawingLivePreview;

		/// <summary>
		/// Mains frequency in Hz from settings. GetTextureFrameAE starts the texture exposure at
		/// 1000/100 = 10 ms for 50, or 1000/120 ≈ 8.33 ms for 60 or any other value.
		/// </summary>
		private int powerFrequency;


		/// <summary>
		/// Pairs a driver-allocated image pointer with its driver memory ID. Every driver call on
		/// the buffer needs both, and FreeImageMem zeroes them so the slot can be allocated again.
		/// </summary>
		class UEYEIMAGE
		{
			public IntPtr pMemory;
			public int MemID;

			public UEYEIMAGE()
			{
				pMemory = IntPtr.Zero;
				MemID = 0;
			}
		}

		/// <summary>
		/// Preview ring slots. The UEYEIMAGE objects stay in place across stop and start while only
		/// their memory is reallocated, which lets FindPreviewImage match the buffer pointer the
		/// driver reports.
		/// </summary>
		private UEYEIMAGE[] livePreviewImages;
		#endregion

		#region Constructor
		/// <summary>
		/// Only stores settings and wires the timer; the camera is not touched until Open. When
		/// live preview is disabled the timer runs from construction, so the trigger is polled
		/// without any preview.
		/// </summary>
		internal uEyeScanner(uEyeScannerMonitor monitor, string uniqueId, string model, string revision, string serialNumber, IScannerSettings settings, string internalCameraModelNumber, string internalCameraSerialNumber)
			: base(uniqueId, model, revision, serialNumber, internalCameraModelNumber, internalCameraSerialNumber)
		{
			this.monitor = monitor;
			this.timer = new UiTimer(20); // millisecond delay when loop counting
			timer.Tick += Timer_Tick;
			if (settings.EnableLivePreview==false)
			{
				this.timer.Enabled = true;
			}

			triggerPreviousState = true;
			// The current and default clocks both start at the configured default. The minimum is
			// 0 until Open reads the camera's range.
			this.currentPixelClock = settings.DefaultPixelClock3MP;
			minPixelClock = 0;
			defaultPixelClock = settings.DefaultPixelClock3MP;
			this.powerFrequency = settings.PowerFrequency;
			this.correctHotPixels = settings.CorrectHotPixels;
			this.calibratingScanner = settings.CalibratingScanner;
			this.EnableLivePreviewFrames = settings.EnableLivePreview;
			present = false;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Bit 0x10 of GPIO bank 1. ReadConfigurationData sets it before reading, and
		/// WriteConfigurationData clears it only for its write loop and sets it again in finally.
		/// </summary>
		private bool EEPROMWriteProtect
		{
			get { return GetGPIO_Bank1(16) == 16; }
			set { SetGPIO_Bank1(value, 16); }
		}
		public override CameraModel Model => CameraModel.SilhouetteStar3MP;

		public int Handle => this.driver.Handle;

		/// <summary>
		/// Acts only when the value changes, and touches hardware only while the driver is open.
		/// Enabling lights all three lasers (mask 7) and turns on charge and both LEDs; disabling
		/// turns them all off. With the camera closed only the flag changes, and
		/// ConfigureLivePreview applies it later.
		/// </summary>
		public override bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled != value)
				{
					enabled = value;
					if (this.driver.IsOpen())
					{
						if (enabled)
						{
							this.Lasers = 7;
							// Illuminate the scanner if it lets go and regains trigger.
							this.IlluminationCharge = true;
							this.IlluminationLeftEnable = true;
							this.IlluminationRightEnable = true;
						}
						else
						{
							this.Lasers = 0;
							this.IlluminationCharge = false;
							this.IlluminationLeftEnable = false;
							this.IlluminationRightEnable = false;
						}
					}
				}
			}
		}
		/// <summary>
		/// Opens the camera temporarily when it is not connected. It reads and verifies the header,
		/// then reads header and payload again in one pass, checks the payload's SHA-1 and
		/// deserialises the UTF-8 text. Only version 2 records are returned; any other version
		/// throws NotSupportedException.
		/// </summary>
		public override CalibrationRecord Calibration
		{
			get
			{
				bool startedCamera = false;

				try
				{
					if (!this.Connected)
					{
						this.driver.InitialiseCamera(UniqueId);
						startedCamera = true;
					}

					var header = GetCameraCalibrationHeader();
					// A version 1 header stores a HeaderLength without its checksum, so the
					// checksum's byte count is added to get the payload offset; for example, a
					// stored 40 plus a 20-byte SHA-1 gives offset 60.
					if (header.Version == 1)
					{
						header.HeaderLength += (short) header.HeaderChecksum.Length;
					}

					int offset = header.HeaderLength;
					int length = header.DataLength;
					int supersetLength = offset + length;

					// The read starts again at EEPROM address 0, so data holds header and payload
					// together; with HeaderLength 60 and DataLength 1000, 1060 bytes are read and
					// the payload starts at index 60.
					byte[] data = ReadConfigurationData(supersetLength);

					// Throws ApplicationException when the SHA-1 over the payload bytes differs
					// from the header's DataChecksum.
					VerifyChecksum(data, header.HeaderLength, header.DataLength, header.DataChecksum);

					string serialized = Encoding.UTF8.GetString(data, header.HeaderLength, header.DataLength);

					switch (header.Version)
					{
						case 1:
							throw new NotSupportedException();
						case 2:
							return CalibrationRecord.Deserialize(serialized);
						default:
							throw new NotSupportedException();
					}
				}
				finally
				{
					// The camera is closed only when this getter opened it, so a scanner that was
					// already connected keeps its handle.
					if (startedCamera)
					{
						this.driver.ExitCamera();
					}
				}
			}
		}

		/// <summary>
		/// Builds the version 2 layout that Calibration reads: the marshalled header followed by
		/// the serialized record. The header is marshalled twice, first to obtain its bytes for the
		/// header checksum and then again with that checksum filled in. The checksum covers the
		/// first HeaderLength minus checksum-length bytes, the same span GetCameraCalibrationHeader
		/// verifies.
		/// </summary>
		public override void WriteCalibrationToCamera(CalibrationRecord calibration)
		{
			byte[] serialized = calibration.Serialize();
			var header = new CameraCalibrationHeaderStruct();
			header.Version = 2;
			header.DataChecksum = CalculateChecksum(serialized, 0, serialized.Length);
			header.DataLength = serialized.Length;
			// HeaderLength is the full marshalled struct size, so version 2 readers need no
			// checksum adjustment to find the payload.
			header.HeaderLength = (short) Marshal.SizeOf(typeof(CameraCalibrationHeaderStruct));

			byte[] data = new byte[header.HeaderLength + header.DataLength];
			MarshalToBuffer(data, 0, header);

			header.HeaderChecksum = CalculateChecksum(data, 0, header.HeaderLength - header.DataChecksum.Length);
			MarshalToBuffer(data, 0, header);
			MarshalToBuffer(data, header.HeaderLength, serialized);

			// Writes and then reads back every byte; any mismatch throws.
			WriteConfigurationData(data);
		}

		/// <summary>
		/// Reads length bytes from EEPROM address 0 using two-byte reads, each address flagged with
		/// I2C_16BIT_DEVICE_ADDRESS. For an odd length the last read's second byte is dropped:
		/// length 5 reads at 0, 2 and 4 and keeps 5 bytes.
		/// </summary>
		private byte[] ReadConfigurationData(int length)
		{
			byte[] data = new byte[length];

			// Write protection is set before reading, so the verify pass inside
			// WriteConfigurationData also reads with the EEPROM protected.
			EEPROMWriteProtect = true;

			for (int i = 0; i < length;)
			{
				var buffer = new byte[2];
				uEye.Error ret = this.driver.ReadI2C(memoryI2cAddr, i | I2C_16BIT_DEVICE_ADDRESS, buffer, 2);
				CheckResult(ret);

				data[i++] = buffer[0];
				if (i >= data.Length)
					break;

				data[i++] = buffer[1];
			}

			return data;
		}

		/// <summary>
		/// Writes data in two-byte chunks from address 0, then reads the whole range back and
		/// compares it byte by byte. For an odd length the last chunk carries a zero second byte,
		/// and the verify compares only data.Length bytes.
		/// </summary>
		private void WriteConfigurationData(byte[] data)
		{
			int i = 0;

			try
			{
				EEPROMWriteProtect = false;

				for (; i < data.Length; i += 2)
				{
					var buffer = new byte[2];
					// copy some date indpendent of the actual buffer size. If the actual
					// buffer size is only 1 byte just copy 1 byte
					buffer[0] = data[i];
					if (i + 1 < data.Length)
					{
						buffer[1] = data[i + 1];
					}

					uEye.Error ret = this.driver.WriteI2C(memoryI2cAddr, i | I2C_16BIT_DEVICE_ADDRESS, buffer, 2);
					CheckResult(ret);
				}
				// The finally sets write protection again whether the writes, the read-back or the
				// comparison throws.
				var writtenBuffer = ReadConfigurationData(data.Length);
				for (var j = 0; j < data.Length; j++)
				{
					if (data[j] != writtenBuffer[j])
					{
						throw new ApplicationException($"EPROM verify failed (Byte #{j}, wrote {data[j]}, read {writtenBuffer[j]})");
					}
				}
			}
			finally
			{
				EEPROMWriteProtect = true;
			}
		}

		/// <summary>
		/// Compares checksum.Length bytes (20 for SHA-1) of the computed hash against
		/// expectedChecksum, which must be at least that long; the first differing byte throws.
		/// </summary>
		private void VerifyChecksum(byte[] data, int offset, int length, byte[] expectedChecksum)
		{
			byte[] checksum = CalculateChecksum(data, offset, length);

			for (int i = 0; i < checksum.Length; i++)
			{
				if (checksum[i] != expectedChecksum[i])
				{
					throw new ApplicationException("Incorrect checksum detected");
				}
			}
		}

		/// <summary>
		/// SHA-1 over the given span through the .NET CNG implementation, giving a 20-byte hash.
		/// </summary>
		private byte[] CalculateChecksum(byte[] data, int offset, int length)
		{
			using (HashAlgorithm algorithm = new SHA1Cng())
			{
				return algorithm.ComputeHash(data, offset, length);
			}
		}

		/// <summary>
		/// Marshals a struct into the byte array at offset while the array is pinned. The array
		/// must have room for Marshal.SizeOf of the struct from offset onward.
		/// </summary>
		private unsafe void MarshalToBuffer(byte[] buffer, int offset, object data)
		{
			fixed (byte* pBuffer = buffer)
			{
				Marshal.StructureToPtr(data, (IntPtr) (pBuffer + offset), false);
			}
		}

		/// <summary>
		/// Overload chosen for byte[] arguments; it copies data whole into buffer at offset.
		/// </summary>
		private void MarshalToBuffer(byte[] buffer, int offset, byte[] data)
		{
			Buffer.BlockCopy(data, 0, buffer, offset, data.Length);
		}

		/// <summary>
		/// Reads exactly the struct's marshalled size from address 0 and checks the header checksum
		/// over all bytes except the checksum's length before returning. A mismatch throws
		/// ApplicationException, which LoadCalibration turns into a null record.
		/// </summary>
		private unsafe CameraCalibrationHeaderStruct GetCameraCalibrationHeader()
		{
			int headerLength = Marshal.SizeOf(typeof(CameraCalibrationHeaderStruct));
			byte[] data = ReadConfigurationData(headerLength);

			fixed (byte* ptr = data)
			{
				var header = (CameraCalibrationHeaderStruct) Marshal.PtrToStructure((IntPtr) ptr, typeof(CameraCalibrationHeaderStruct));
				VerifyChecksum(data, 0, headerLength - header.HeaderChecksum.Length, header.HeaderChecksum);

				return header;
			}
		}
		#endregion
		#region Public Methods

		/// <summary>
		/// Called from Open after the camera is initialised. It sets the camera IO direction and
		/// mask, drives the flash strobe low, and writes 0 to every bit of both GPIO banks, so
		/// EEPROMWriteProtect reads false until the next ReadConfigurationData. It then writes 0 to
		/// expander registers 0x06 and 0x07. In calibration mode none of the driver results are
		/// checked.
		/// </summary>
		private void ConfigureGPIO()
		{
			uEye.Error ret = this.driver.SetIO(1); // GPIO 1-4 configured as outputs; GPIO 5-8 configured as inputs
			if (!calibratingScanner)
				CheckResult(ret);

			ret = this.driver.SetIOMask(3); // GPIO 1,2 are used for flash strobe feature (on LED and OffLED)
			if (!calibratingScanner)
				CheckResult(ret);

			ret = this.driver.SetFlashStrobe(IO_FLASH_MODE_CONSTANT_LOW, 0);
			if (!calibratingScanner)
				CheckResult(ret);

			// Set LEDs on/off
			this.SetGPIO_Bank0(0, 0xFF);

			// Turn Charge(5), LED(4), LED(3), LED(2), LED(1) on
			this.SetGPIO_Bank1(0x00, 0xFF);

			// Configure GPIO's polarity to High/High
			// GPIO 5,6,7,8 are Input polarity
			byte[] _config = new byte[1];
			// GPIO 1-4 Active High
			_config[0] = 0x00;
			ret = this.driver.WriteI2C(GPIOI2cAddr, 0x06, _config, 1);
			if (!calibratingScanner)
				CheckResult(ret);

			// GPIO 5-8 Active High
			ret = this.driver.WriteI2C(GPIOI2cAddr, 0x07, _config, 1);
			if (!calibratingScanner)
				CheckResult(ret);

		}

		/// <summary>
		/// Reads expander register 0x02 and returns only the bits in mask, so callers test a flag
		/// by comparing the result with the mask itself. Bits used here: 1, 2 and 4 are the lasers,
		/// 8 the right LED, 0x10 the left LED, 0x20 the torch and 0x80 the charge line. When
		/// calibrating, a failed read returns 0 from the fresh buffer.
		/// </summary>
		private byte GetGPIO_Bank0(byte mask)
		{
			byte[] config = new byte[1];
			// Get the GPIO config
			uEye.Error ret = this.driver.ReadI2C(GPIOI2cAddr, 0x02, config, config.Length);
			if (!this.calibratingScanner)
				CheckResult(ret);

			return (byte)(config[0] & mask);
		}
		/// <summary>
		/// Read-modify-write that keeps bits outside mask and takes bits inside mask from value.
		/// For example, current 0x27, value 0x08 and mask 0x0F give (0x27 &amp; 0xF0) | 0x08 =
		/// 0x28.
		/// </summary>
		private void SetGPIO_Bank0(byte value, byte mask)
		{
			// Get the current value to mask with
			byte current = GetGPIO_Bank0(0xFF);
			// Set the GPIO config
			byte[] config = new byte[] { (byte)(current & ~mask | (value & mask)) };
			uEye.Error ret = this.driver.WriteI2C(GPIOI2cAddr, 0x02, config, config.Length);
			if (!this.calibratingScanner)
				CheckResult(ret);
		}

		/// <summary>
		/// Sets every bit of mask when value is true and clears them all when it is false.
		/// </summary>
		private void SetGPIO_Bank0(bool value, byte mask)
		{
			this.SetGPIO_Bank0((byte)(value ? mask : 0x00), mask);
		}
		/// <summary>
		/// Same as bank 0 but on register 0x03, where bit 0x10 is the EEPROM write protect.
		/// </summary>
		private byte GetGPIO_Bank1(byte mask)
		{
			byte[] config = new byte[1];
			// Get the GPIO config
			uEye.Error ret = this.driver.ReadI2C(GPIOI2cAddr, 0x03, config, config.Length);
			if (!this.calibratingScanner)
				CheckResult(ret);

			return (byte)(config[0] & mask);
		}
		/// <summary>
		/// Read-modify-write on bank 1 with the same masking rule as SetGPIO_Bank0.
		/// </summary>
		private void SetGPIO_Bank1(byte value, byte mask)
		{
			// Get the current value to mask with
			byte current = GetGPIO_Bank1(0xFF);
			// Set the GPIO config
			byte[] config = new byte[] { (byte)(current & ~mask | (value & mask)) };
			uEye.Error ret = this.driver.WriteI2C(GPIOI2cAddr, 0x03, config, config.Length);
			if (!this.calibratingScanner)
				CheckResult(ret);
		}

		private void SetGPIO_Bank1(bool value, byte mask)
		{
			this.SetGPIO_Bank1((byte)(value ? mask : 0x00), mask);
		}


		/// <summary>
		/// Turns on charge and both LEDs and raises the flash strobe, then in finally drops the
		/// strobe and restores the two LED states. Charge stays on. The flash is high only for the
		/// time between these driver calls, since nothing waits in between.
		/// </summary>
		public void PerformFlash()
		{
			// activating the Flash LED for some duration
			bool left = IlluminationLeftEnable;
			bool right = IlluminationRightEnable;

			try
			{
				IlluminationCharge = true;
				IlluminationLeftEnable = true;
				IlluminationRightEnable = true;
				IlluminationFlash = true;
			}
			finally
			{
				IlluminationFlash = false;
				IlluminationLeftEnable = left;
				IlluminationRightEnable = right;
			}
		}

		public int GetNumberOfCameras()
		{
			return this.driver == null? 0 : this.driver.GetNumberOfCameras();
		}

		/// <summary>
		/// Any existing handle is closed first, since one instance holds one camera handle. Order
		/// matters: calibration and GPIO need an initialised camera, sensorSize must be known
		/// before previewBitmap and the preview buffers, and InitializeLivePreview creates the
		/// slots that StartLivePreview fills. On any failure the scanner reports itself to the
		/// monitor and rethrows.
		/// </summary>
		public override void Open(Control parent, Action<Bitmap> frameAvailableCallback)
		{
			
			try
			{
				// only initialise the camera if this specific instance does not
				// have a handle to the camera. There is only one handle for the camera.

				log.Warn("UESO: Entered");
				if (this.Connected)
				{
					log.Warn("UESO:     was connected - so closing our handle...");
					this.Close();
				}

				if (!this.Connected)
				{
					this.driver.InitialiseCamera(this.UniqueId);
				}

				log.Warn("UESO:   loading calibration");
				// Calibration failures are swallowed inside LoadCalibration, so Open continues
				// with calibrationRecord null.
				this.LoadCalibration();

				log.Warn("UESO:   configuring GPIO");
				this.ConfigureGPIO();

				this.frameAvailableCallback = frameAvailableCallback;


				if (EnableLivePreviewFrames)
				{
					// Illuminate the scanner if it lets go and regains trigger.
					log.Warn("UESO:   set illumination on");
					this.IlluminationCharge = true;
					this.IlluminationLeftEnable = true;
					this.IlluminationRightEnable = true;
				}

				// As per UM send IS_SET_FRAME_RATE an initial frame rate slightly greater
				//  than actually required.
				log.Warn("UESO:   setting frame rate");
				uEye.Error ret;
				double actualFrameRate = 0.0;
				double frameRateHi = 25.5;
				// Requests 25.5 fps; the driver reports the rate it actually set in
				// actualFrameRate.
				ret = this.driver.SetFrameRate(frameRateHi, ref actualFrameRate);
				log.DebugFormat("New frame rate: {0}fps", actualFrameRate);
				CheckResult(ret);

				log.Warn("UESO:   determining sensor size");
				// Set camera image sizes
				this.sensorSize = this.GetSensorSize();
				// Preview frames are half the sensor in each direction, the same size
				// StartLivePreview allocates.
				this.previewBitmap = new Bitmap(this.sensorSize.Width / 2, this.sensorSize.Height / 2);

				log.Warn("UESO:   setting pixel clock");
				// Set PixelClock to the configured value and get minimum available and maximum useful
				// pixel clock values.
				this.GetMinMaxPixelClock();
				// The clock range is read just above, before currentPixelClock is applied, so that
				// CaptureSDR can clamp the default into it later.
				ret = this.driver.SetPixelClock(this.currentPixelClock);
				CheckResult(ret);

				if (correctHotPixels)
				{
					log.Warn("UESO:   enabling camera correction of hotpixels");
					ret = this.driver.EnableHotPixel(IS_HOTPIXEL_CAMERA_CORRECTION);
					CheckResult(ret);
				}
				else
				{
					log.Warn("UESO:   disabling camera correction of hotpixels");
					ret = this.driver.EnableHotPixel(uEye.HOTPIXEL_DISABLE_CORRECTION);
					CheckResult(ret);
				}

				log.Warn("UESO:   initialising live preview");
				// Initialise live preview mode
				this.InitializeLivePreview();

				log.Warn("UESO:   starting live preview");
				// Start live preview mode
				this.StartLivePreview();

				// Trigger polling is switched on only after preview is running.
				this.triggerWatcherEnabled = true;
			}
			catch (Exception ex)
			{
				log.Debug("Failed to open uEyeScanner instance", ex);

				this.monitor.RemoveMisbehavingScanner(this);

				log.Warn("UESO: Throw exception");
				throw;
			}
			log.Warn("UESO: Exited");
		}

		/// <summary>
		/// Tears down without letting errors escape the body. Lasers and every illumination output
		/// go off, preview state and the message window are dropped, and the driver sequence is
		/// cleared, all with ignoreErrors set. Exceptions are swallowed, so ExitCamera in finally
		/// always runs. A later Open rebuilds the window and slots through InitializeLivePreview.
		/// </summary>
		public override void Close()
		{
			try
			{
				frameAvailableCallback = null;
				this.ignoreErrors = true;
				// Disable the capture watcher thread
				this.triggerWatcherEnabled = false;

				// Turn off lasers
				this.Lasers = 0;

				this.IlluminationLeftEnable = false;
				this.IlluminationRightEnable = false;
				this.IlluminationFlash = false;
				this.IlluminationTorch = false;
				this.IlluminationCharge = false;

				this.livePreviewEnabled = false;
				this.livePreviewMessageWindow = null;

				this.livePreviewImages = null;

				this.driver.ClearSequence();
			}
			catch (Exception)
			{

			}
			finally
			{
				this.driver.ExitCamera();				
				this.ignoreErrors = false;
				
			}
		}

		/// <summary>
		/// Close clears frameAvailableCallback, so it is kept first and passed to Open, which
		/// restarts live preview and trigger polling.
		/// </summary>
		private void Reopen()
		{
			Action<Bitmap> currentFrameAvailableCallback = this.frameAvailableCallback;

			log.Info("attempting to close existing device driver handle");
			this.Close();
			log.Info("haved closed existing device driver handle");

			log.Info("attempting to open new device driver handle");
			this.Open(null, currentFrameAvailableCallback);
			log.Info("have opened new device driver handle");
		}

		/// <summary>
		/// With start true: stops preview, snapshots clock, exposure and gain, and switches to
		/// software-triggered 24-bit capture on focusCaptureAoi. It applies fixed settings (clock
		/// 9, 18 fps, 50 ms exposure, gain 10, no edge enhancement), turns lasers off and the torch
		/// on, and precomputes the ROI offsets and taper windows for CaptureFocusToolData. With
		/// start false it only restarts live preview, which reapplies the preview settings.
		/// </summary>
		public void SetUpFocusTool(bool start)
		{
			if (start)
			{
				// Preview clock, exposure and gain are applied here, so the snapshot taken below
				// records the preview values.
				this.driver.SetPixelClock(this.currentPixelClock);
				StopLivePreview();
				this.driver.SetExposure(previewExposure);
				this.driver.SetHardwareGain(previewGain, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);

				// Disable the capture watcher thread
				this.triggerWatcherEnabled = false;

				// SetupImageCapture changes some of the settings, so store the current ones first
				this.savedExposure = Double.NaN;
				this.savedGain = 0;

				// Store the current pixel clock
				this.driver.GetPixelClock(ref this.savedPixelClock);

				// Store the current exposure
				this.driver.GetExposure(ref this.savedExposure);

				// Store the current gain value
				this.savedGain = (int)this.driver.SetHardwareGain(IS_GET_CURRENT_VALUE, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);

				SetupImageCapture();

				// Calculated auxilliary variables which are constant so can be pre-calculated.
				xOffsetRoi = (focusCaptureAoi.Width - roiWidth) / 2;
				yOffsetRoi = (focusCaptureAoi.Height - roiHeight) / 2;

				n_pixels = roiWidth * roiHeight;

				horizontal_window = new double[roiWidth];
				vertical_window = new double[roiWidth];

				// We will cosine taper the edges into the main grid by 25% in each direction

				int apodise = roiWidth / 4;

				int k;

				for (k = 0; k < roiWidth; k++)
				{
					horizontal_window[k] = 1.0;
				}
				// Cosine taper. The first and last apodise = roiWidth/4 samples follow 0.5(1 -
				// cos((k+1)π/(apodise+1))), mirrored at index roiWidth-k-1, and the middle stays
				// 1. With roiWidth 256, apodise is 64: k = 0 gives about 0.0006 and k = 63 about
				// 0.9994.
				for (k = 0; k < apodise; k++)
				{
					horizontal_window[k] = 0.5 * (1 - Math.Cos((k + 1) * Math.PI / (apodise + 1)));

					horizontal_window[roiWidth - k - 1] = horizontal_window[k];
				}

				apodise = roiHeight / 4;
				// Same taper for rows. vertical_window was allocated with roiWidth entries, so
				// roiHeight must not exceed roiWidth.
				for (k = 0; k < roiHeight; k++)
				{
					vertical_window[k] = 1.0;
				}

				for (k = 0; k < apodise; k++)
				{
					vertical_window[k] = 0.5 * (1 - Math.Cos((k + 1) * Math.PI / (apodise + 1)));

					vertical_window[roiHeight - k - 1] = vertical_window[k];
				}

				uEye.Error ret;
				// Disable binning and subsampling
				this.driver.SetSubSampling(IS_SUBSAMPLING_DISABLE);
				this.driver.SetBinning(IS_BINNING_DISABLE);

				// Set the AOI
				ret = this.driver.SetAOI(focusCaptureAoi);

				// Retrieve the AOI when succesfully set
				ret = this.driver.GetAOI(ref focusCaptureAoi);
				// Disable automatic control of parameters by setting them to zero

				double val = 0;
				double dummy = 0;
				ret = this.driver.SetAutoParameter(IS_SET_ENABLE_AUTO_FRAMERATE, ref val, ref dummy);

				int hardwareGain = 10;

				double exposure = 50;
				double actualExposure = Double.NaN;
				double frameRate = 18;

				// currentPixelClock itself is overwritten, so it stays 9 until Open or CaptureSDR
				// assigns it again, and frames record that value.
				this.currentPixelClock = 9;
				ret = this.driver.SetPixelClock(this.currentPixelClock);
				CheckResult(ret);
				double actualFrameRate = Double.NaN;
				int restoreGain = 0; // Some variable to store gain value in
				this.driver.SetFrameRate(frameRate, ref actualFrameRate);
				this.driver.SetExposure(exposure);
				this.driver.GetExposure(ref actualExposure);
				this.driver.SetHardwareGain(hardwareGain, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
				restoreGain = (int)this.driver.SetHardwareGain(IS_GET_CURRENT_VALUE, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
				this.driver.SetEdgeEnhancement(0u);

				Lasers = 0;
				IlluminationTorch = true;
			}
			else
			{
				StartLivePreview();
			}
		}

		/// <summary>
		/// Captures one frame of focusCaptureAoi into a frame buffer registered with the driver and
		/// analyses the green channel of the centred ROI. It reports the largest value, mean_w (the
		/// sum of taper-weighted values over n_pixels) and the variance of the taper-weighted
		/// deviations from the unweighted mean. The trigger watcher is switched back on in finally.
		/// </summary>
		public unsafe bool CaptureFocusToolData(out double mean_w, out double max_pixel_value, out double variance, out Image frame)
		{
			uEye.Error ret;
			var roi = new double[this.roiHeight, this.roiWidth];
			try
			{
				frame = null;
				variance = Double.NaN;
				max_pixel_value = 0;
				mean_w = 0;

				// Prepare the capture area

				var drawingImage = new Frame(focusCaptureAoi.Width, focusCaptureAoi.Height);
				int id = 0;

				CheckResult(driver.SetAllocatedImageMem(drawingImage.Image.Width, drawingImage.Image.Height, 24, drawingImage.Image.Buffer, ref id));
				CheckResult(driver.SetImageMem(drawingImage.Image.Buffer, id));

				// Acquire limited duration focus tool image
				ret = driver.FreezeVideo(50);
				CheckResult(ret);

				if (ret == uEye.Error.IS_SUCCESS)
				{
					var img = drawingImage.Image.Copy();
					double mean = 0;

					// Push into appropriate vector and prepare preview image
					for (int y = 0; y < roiHeight; y++)
					{
						for (int x = 0; x < roiWidth; x++)
						{
							roi[y, x] = img[yOffsetRoi + y][xOffsetRoi + x].g;

							max_pixel_value = Math.Max(max_pixel_value, roi[y, x]);

							mean += roi[y, x];

							mean_w += roi[y, x] * horizontal_window[x] * vertical_window[y];
						}
					}

					mean = mean / n_pixels;
					mean_w = mean_w / n_pixels;

					double sum = 0;
					double sum2 = 0;

					for (int y = 0; y < roiHeight; y++)
					{
						for (int x = 0; x < roiWidth; x++)
						{
							double tmp = (roi[y, x] - mean) * horizontal_window[x] * vertical_window[y];

							sum2 += tmp * tmp;
							sum += tmp;

						}
					}

					// Variance is E[t²] - (E[t])² over n_pixels, where t is the tapered deviation;
					// two pixels with t = 1 and 3 give (1+9)/2 - 2² = 1.
					variance = sum2 / n_pixels - Math.Pow((sum / n_pixels), 2);

					frame = drawingImage.Image.ToBitmap();
				}

				CheckResult(driver.FreeImageMem(drawingImage.Image.Buffer, id));
			}
			finally
			{
				this.triggerWatcherEnabled = true;

			}

			return ret != uEye.Error.IS_SUCCESS;

		}

		/// <summary>
		/// Captures the frames for a calibration record: three frames each lit by one laser, then a
		/// texture frame blended from a left-LED capture and a right-LED capture, plus an LED
		/// balance figure. Each stage runs an exposure search unless use_fixed_exposure selects
		/// model-specific fixed exposures. The finally frees every driver buffer and restores
		/// preview, exposure, gain, colour converter, gamma 160 and trigger polling.
		/// </summary>
		public unsafe SDR CaptureCalibrationSDR(bool use_fixed_exposure)
		{
			SDR_Star sdr = null;
			uEye.Error ret;

			uint laserPixelClock = 24;
			uint texturePixelClock = 24;
			int laserGamma = 160;
			int textureGamma = 100;
			uint savedEdgeEnhancement = 0;
			uint savedCalibrationPixelClock = 0;

			var sw = new Stopwatch();
			sw.Start();

			Frame textureLeftFrame = null;
			Frame textureRightFrame = null;
			Frame textureFrame = null;
			int textureMemId = 0;
			int textureLeftMemId = 0;
			int textureRightMemId = 0;
			Frame[] laserFrames = null;
			int[] laserMemIds = null;

			int currentConverterMode = -1;
			int defaultConverterMode = -1;
			int supportedConverterModes = -1;
			// The colour mode and converter are read before anything changes, so the finally can
			// put the converter back; software 3x3 conversion is used meanwhile.
			int colorMode = (int)this.driver.SetColorMode(IS_GET_CURRENT_VALUE);
			this.driver.GetColorConverter(colorMode, ref currentConverterMode, ref defaultConverterMode, ref supportedConverterModes);
			this.driver.SetColorConverter(colorMode, IS_CONV_MODE_SOFTWARE_3X3);

			try
			{
				this.triggerWatcherEnabled = false;

				double textureInitialExposure, textureFixedExposure;
				int textureHardwareGain = 12;
				int textureMinIntensity = AE_laser_threshold;
				int textureMaxIntensity = 250;
				int textureMaxIterations = 12;
				double textureExposureBoost = 4;
				double leftLedStrength = 0;
				double rightLedStrength = 0;

				double laserInitialExposure, laserFixedExposure;
				int laserSubSampling = 1;
				int laserHardwareGain = 0;
				int laserMinRed = AE_laser_threshold;
				int laserMaxRed = 250;
				int laserMaxIterations = 12;
				double laserExposureBoost = 1.75;
				// Lasers masks for the three laser frames, one laser on per frame.
				byte[] laserMasks = new byte[] { 1, 2, 4 };

				if (Model == CameraModel.SilhouetteStar5MP)
				{
					textureInitialExposure = 75;
					laserInitialExposure = 1.5;
					textureFixedExposure = 115;
					laserFixedExposure = 3.5;
				}
				else
				{
					textureInitialExposure = 100;
					laserInitialExposure = 1.5;
					textureFixedExposure = 125;
					laserFixedExposure = 3.5;
				}

				Size sensor = GetSensorSize();
				textureLeftFrame = new Frame(sensor.Width, sensor.Height);
				textureRightFrame = new Frame(sensor.Width, sensor.Height);
				textureFrame = new Frame(sensor.Width, sensor.Height);
				// laserSubSampling is 1, so the laser frames are full sensor size and subsampling
				// is disabled below.
				Frame laser1Frame = new Frame(sensor.Width / laserSubSampling, sensor.Height / laserSubSampling);
				Frame laser2Frame = new Frame(sensor.Width / laserSubSampling, sensor.Height / laserSubSampling);
				Frame laser3Frame = new Frame(sensor.Width / laserSubSampling, sensor.Height / laserSubSampling);

				double savedCalibrationExposure = Double.NaN;
				int savedCalibrationGain = 0;
				double currentExposure = Double.NaN;
				double actualExposure = Double.NaN;
				double newExposure = Double.NaN;
				double laserAeExposure = Double.NaN;

				// Store the current camera settings
				this.driver.GetExposure(ref savedCalibrationExposure);
				savedCalibrationGain = (int)this.driver.SetHardwareGain(IS_GET_CURRENT_VALUE, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
				this.driver.GetEdgeEnhancment(ref savedEdgeEnhancement);
				this.driver.GetPixelClock(ref savedCalibrationPixelClock);

				StopLivePreview();
				SetupImageCapture();

				// Laser capture settings
				this.driver.SetPixelClock(laserPixelClock);
				this.driver.SetGamma(laserGamma);
				this.driver.SetBinning(IS_BINNING_DISABLE);
				if (laserSubSampling == 2)
				{
					this.driver.SetSubSampling(IS_SUBSAMPLING_2X);
				}
				else
				{
					this.driver.SetSubSampling(IS_SUBSAMPLING_DISABLE);
				}
				this.driver.SetEdgeEnhancement(0u);
				this.driver.SetExposure(laserInitialExposure);
				this.driver.GetExposure(ref currentExposure);
				this.driver.SetHardwareGain(laserHardwareGain, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
				IlluminationTorch = false;
				IlluminationFlash = false;

				laserFrames = new Frame[] { laser1Frame, laser2Frame, laser3Frame };
				laserMemIds = new int[laserFrames.Length];

				// All three laser buffers are registered with the driver up front; SetImageMem
				// then selects which one each capture fills.
				for (int i = 0; i < laserFrames.Length; i++)
				{
					ret = this.driver.SetAllocatedImageMem(laserFrames[i].Image.Width, laserFrames[i].Image.Height, 24, laserFrames[i].Image.Buffer, ref laserMemIds[i]);
					CheckResult(ret);
				}

				for (int laser = 0; laser < laserFrames.Length; laser++)
				{
					this.Lasers = laserMasks[laser];
					ret = this.driver.SetImageMem(laserFrames[laser].Image.Buffer, laserMemIds[laser]);
					CheckResult(ret);

					if (use_fixed_exposure)
					{
						currentExposure = laserFixedExposure;
					}
					else
					{
						int iteration = 0;
						byte redMax = 0;
						// Repeats until the brightest red pixel lies within [200, 250] or 12
						// captures have been taken, with at least one capture because redMax
						// starts at 0. A zero maximum is treated as 128. The exposure the driver
						// actually accepts is read back and used for the next pass.
						for (; (redMax < laserMinRed || redMax > laserMaxRed) && iteration < laserMaxIterations; iteration++)
						{
							CaptureCalibrationFrame("laser_" + (laser + 1) + " AE");

							PixelArray laserImage = laserFrames[laser].Image;
							redMax = 0;
							for (int y = 0; y < laserImage.Height; y++)
							{
								for (int x = 0; x < laserImage.Width; x++)
								{
									byte value = laserImage[y][x].r;
									if (value > redMax)
									{
										redMax = value;
									}
								}
							}

							if (redMax == 0)
							{
								redMax = 128;
							}

							if (redMax < laserMinRed)
							{
								// Too dark: exposure scales by (250/redMax)^1.6 and is rounded to
								// a whole number. For example, 1.5 with redMax 100 gives 1.5 ×
								// 2.5^1.6 ≈ 6.498, which rounds to 6. Too bright divides the
								// exposure by 4.
								newExposure = (int)Math.Round(currentExposure * Math.Exp(laserGamma / 100.0 * (Math.Log(AE_laser_targetRedMax) - Math.Log(redMax))));
							}
							else if (redMax > laserMaxRed)
							{
								newExposure = currentExposure / 4;
							}
							else
							{
								newExposure = currentExposure;
							}

							this.driver.SetExposure(newExposure);
							this.driver.GetExposure(ref actualExposure);
							currentExposure = actualExposure;
						}
					}

					// Capture the laser frame with a boosted exposure, then return to the AE exposure
					laserAeExposure = currentExposure;
					// The laser frame itself is taken at 1.75 times the AE result, and the AE
					// exposure is then restored, so the next laser's search starts from it.
					newExposure = currentExposure * laserExposureBoost;
					this.driver.SetExposure(newExposure);
					this.driver.GetExposure(ref actualExposure);

					CaptureCalibrationFrame("laser_" + (laser + 1));

					this.driver.SetExposure(laserAeExposure);
					this.driver.GetExposure(ref currentExposure);
				}

				// Texture capture settings
				this.driver.SetPixelClock(texturePixelClock);
				this.driver.SetEdgeEnhancement(1u);
				this.driver.SetGamma(textureGamma);
				this.driver.SetSubSampling(IS_SUBSAMPLING_DISABLE);
				this.driver.SetBinning(IS_BINNING_DISABLE);
				this.driver.SetExposure(textureInitialExposure);
				this.driver.GetExposure(ref currentExposure);
				this.driver.SetHardwareGain(textureHardwareGain, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
				IlluminationFlash = false;
				IlluminationTorch = true;
				this.Lasers = 0;

				// The combined texture buffer also receives the texture AE captures; the left and
				// right buffers are registered now and selected later.
				ret = this.driver.SetAllocatedImageMem(textureFrame.Image.Width, textureFrame.Image.Height, 24, textureFrame.Image.Buffer, ref textureMemId);
				CheckResult(ret);
				ret = this.driver.SetImageMem(textureFrame.Image.Buffer, textureMemId);
				CheckResult(ret);
				ret = this.driver.SetAllocatedImageMem(textureLeftFrame.Image.Width, textureLeftFrame.Image.Height, 24, textureLeftFrame.Image.Buffer, ref textureLeftMemId);
				CheckResult(ret);
				ret = this.driver.SetAllocatedImageMem(textureRightFrame.Image.Width, textureRightFrame.Image.Height, 24, textureRightFrame.Image.Buffer, ref textureRightMemId);
				CheckResult(ret);

				if (use_fixed_exposure)
				{
					currentExposure = textureFixedExposure;
				}
				else
				{
					int iteration = 0;
					// Texture AE uses the maximum intensity value, skipping row 0 and column 0,
					// aiming for [200, 250] within 12 captures. Too dark scales exposure linearly:
					// 100 with a maximum of 125 gives 250 × 100 / 125 = 200. Too bright divides by
					// 4, and a zero maximum counts as 128.
					for (byte intensityMax = 0; (intensityMax < textureMinIntensity || intensityMax > textureMaxIntensity) && iteration < textureMaxIterations; iteration++)
					{
						CaptureCalibrationFrame("texture AE");

						PixelArray textureImage = textureFrame.Image;
						intensityMax = 0;
						for (int y = 1; y < textureImage.Height; y++)
						{
							for (int x = 1; x < textureImage.Width; x++)
							{
								pixel value = textureImage[y][x];
								if (value.i > intensityMax)
								{
									intensityMax = (byte)value.i;
								}
							}
						}

						if (intensityMax == 0)
						{
							intensityMax = 128;
						}

						if (intensityMax < textureMinIntensity)
						{
							newExposure = textureMaxIntensity * currentExposure / intensityMax;
						}
						else if (intensityMax > textureMaxIntensity)
						{
							newExposure = currentExposure / 4;
						}
						else
						{
							newExposure = currentExposure;
						}

						this.driver.SetExposure(newExposure);
						this.driver.GetExposure(ref actualExposure);
						currentExposure = actualExposure;
					}
				}

				// Check the balance between the left and right LEDs
				IlluminationRightEnable = false;
				// The LED balance captures use the AE exposure without boost, each with one LED
				// lit and the other off; both LEDs are on again afterwards.
				ret = this.driver.SetImageMem(textureLeftFrame.Image.Buffer, textureLeftMemId);
				CheckResult(ret);
				CaptureCalibrationFrame("texture_left_LED_check");

				IlluminationLeftEnable = false;
				IlluminationRightEnable = true;
				ret = this.driver.SetImageMem(textureRightFrame.Image.Buffer, textureRightMemId);
				CheckResult(ret);
				CaptureCalibrationFrame("texture_right_LED_check");

				IlluminationLeftEnable = true;

				PixelArray leftImage = textureLeftFrame.Image;
				PixelArray rightImage = textureRightFrame.Image;
				for (int column = 0; column < sensor.Width; column++)
				{
					for (int row = 0; row < sensor.Height; row++)
					{
						leftLedStrength += leftImage[row][column].i;
						rightLedStrength += rightImage[row][column].i;
					}
				}

				// ledRatio is |L - R| / mean(L, R); sums of 100 and 80 give 20/90 ≈ 0.222. It is
				// stored only as text and through the two strengths on the record.
				double ledRatio = Math.Abs(leftLedStrength - rightLedStrength) / (0.5 * (leftLedStrength + rightLedStrength));
				string ledRatioMessage = string.Format("Ratio of left/right LED intensities (abs(delta)/mean) = {0:0.000}", ledRatio);

				// Capture the left and right lit texture frames with a boosted exposure
				newExposure = currentExposure * textureExposureBoost;
				// The final left and right texture frames use four times the AE exposure.
				this.driver.SetExposure(newExposure);
				this.driver.GetExposure(ref actualExposure);

				IlluminationRightEnable = false;
				ret = this.driver.SetImageMem(textureLeftFrame.Image.Buffer, textureLeftMemId);
				CheckResult(ret);
				CaptureCalibrationFrame("texture_left");

				IlluminationLeftEnable = false;
				IlluminationRightEnable = true;
				ret = this.driver.SetImageMem(textureRightFrame.Image.Buffer, textureRightMemId);
				CheckResult(ret);
				CaptureCalibrationFrame("texture_right");

				IlluminationLeftEnable = true;

				// Combine the left lit and right lit frames, blending them across a band in the middle
				int blendWidth = sensor.Width / 4;
				// The blend band is the middle quarter of the width.
				double[] rightWeights = new double[blendWidth];
				double[] leftWeights = new double[blendWidth];
				for (int i = 0; i < blendWidth; i++)
				{
					// Right weights rise as 0.5(1 + sin(π(i - w/2)/w)), from 0 at i = 0 to nearly
					// 1 at the band's end; left weights are the complement, so each pair sums to
					// 1.
					rightWeights[i] = 0.5 * (1 + Math.Sin(Math.PI * (i - blendWidth / 2.0) / blendWidth));
					leftWeights[i] = 1 - rightWeights[i];
				}

				PixelArray leftTexture = textureLeftFrame.Image;
				PixelArray rightTexture = textureRightFrame.Image;
				PixelArray combined = textureFrame.Image;
				// For a 2048-wide frame, blendWidth is 512 and blendStart is (2048 - 512)/2 = 768.
				// Columns 0-767 come from the left frame, 768-1279 are blended, and 1280-2047 come
				// from the right frame.
				int blendStart = (combined.Width - blendWidth) / 2;
				int col = 0;

				for (; col < blendStart; col++)
				{
					for (int row = 0; row < combined.Height; row++)
					{
						combined[row][col] = leftTexture[row][col];
					}
				}

				for (int i = 0; i < blendWidth; i++)
				{
					for (int row = 0; row < combined.Height; row++)
					{
						combined[row][col] = leftWeights[i] * leftTexture[row][col] + rightWeights[i] * rightTexture[row][col];
					}
					col++;
				}

				for (; col < combined.Width; col++)
				{
					for (int row = 0; row < combined.Height; row++)
					{
						combined[row][col] = rightTexture[row][col];
					}
				}

				// The record that is kept starts from GetDesignValues for SilhouetteStar3MP; model
				// number, target version 2 and the LED figures are then set on it.
				var calibration = new CalibrationRecord_Star();
				calibration.setInternalCameraInfo(InternalCameraModelNumber, InternalCameraRevisionNumber, InternalCameraSerialNumber);
				calibration = CalibrationRecord_Star.GetDesignValues(CameraModel.SilhouetteStar3MP);
				calibration.ModelNumber = (int)Model;
				calibration.CalibrationTargetVersion = 2;
				calibration.LeftLEDStrength = leftLedStrength;
				calibration.RightLEDStrength = rightLedStrength;
				calibration.LEDRatioMessage = ledRatioMessage;

				// ScannerInfo is filled with -1 values and the literal serial text shown.
				var scannerInfo = new ScannerInfo(-1, -1, -1, -1, -1, -1, "InvalidSN");
				sdr = new SDR_Star(calibration, scannerInfo, textureFrame, laser1Frame, laser2Frame, laser3Frame);
			}
			finally
			{
				// Each buffer is freed only when its frame was created. Live preview, preview
				// exposure and gain, the colour converter and trigger polling are restored even
				// when a capture throws.
				if (laserFrames != null)
				{
					for (int i = 0; i < laserFrames.Length; i++)
					{
						this.driver.FreeImageMem(laserFrames[i].Image.Buffer, laserMemIds[i]);
					}
				}

				if (textureFrame != null)
				{
					this.driver.FreeImageMem(textureFrame.Image.Buffer, textureMemId);
				}

				if (textureLeftFrame != null)
				{
					this.driver.FreeImageMem(textureLeftFrame.Image.Buffer, textureLeftMemId);
				}

				if (textureRightFrame != null)
				{
					this.driver.FreeImageMem(textureRightFrame.Image.Buffer, textureRightMemId);
				}

				// Return to live preview settings
				this.driver.SetEdgeEnhancement(savedEdgeEnhancement);
				this.driver.SetPixelClock(savedCalibrationPixelClock);
				StartLivePreview();
				this.driver.SetExposure(previewExposure);
				this.driver.SetHardwareGain(previewGain, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
				this.driver.SetColorConverter(colorMode, currentConverterMode);
				this.driver.SetGamma(160);
				this.triggerWatcherEnabled = true;
			}

			return sdr;
		}

		/// <summary>
		/// Captures one frame into a laserMaskCaptureWidth x laserMaskCaptureHeight buffer. For the
		/// third laser it reports the largest red value over the middle half of rows in the
		/// leftmost and in the rightmost column; with 384 rows, rows 96 to 287 are scanned. Trigger
		/// polling is switched back on in finally.
		/// </summary>
		public bool CaptureLaserMaskToolData(out int laser1top, out int laser1bottom, out int laser2top, out int laser2bottom, out int laser3left, out int laser3right, out Image frame)
		{
			laser1top = laser1bottom = laser2top = laser2bottom = laser3left = laser3right = 0;
			uEye.Error ret;
			try
			{
				frame = null;

				var frameBuffer = new Frame(this.laserMaskCaptureWidth, this.laserMaskCaptureHeight);
				int id = 0;
				CheckResult(this.driver.SetAllocatedImageMem(frameBuffer.Image.Width, frameBuffer.Image.Height, 24, frameBuffer.Image.Buffer, ref id));
				CheckResult(this.driver.SetImageMem(frameBuffer.Image.Buffer, id));

				ret = this.driver.FreezeVideo(1);
				CheckResult(ret);

				if (ret == uEye.Error.IS_SUCCESS)
				{
					PixelArray img = frameBuffer.Image.Copy();

					// Determine mask representation for 3rd laser: far left and far right pixel values, normalised to range 0 - 255
					int x = 0;
					for (int y = (frameBuffer.Image.Height / 4); y < (3 * frameBuffer.Image.Height / 4); y++)
					{
						int tmp = img[y, x].r;

						laser3left = Math.Max(laser3left, tmp);
					}

					x = frameBuffer.Image.Width - 1;
					for (int y = (frameBuffer.Image.Height / 4); y < (3 * frameBuffer.Image.Height / 4); y++)
					{
						int tmp = img[y, x].r;

						laser3right = Math.Max(laser3right, tmp);
					}

					frame = frameBuffer.Image.ToBitmap();
				}

				CheckResult(this.driver.FreeImageMem(frameBuffer.Image.Buffer, id));
			}
			finally
			{
				this.triggerWatcherEnabled = true;

			}

			return ret != uEye.Error.IS_SUCCESS;
		}


		/// <summary>
		/// Pairs with SetUpLaserMaskTool: it re-enables trigger polling and restarts live preview,
		/// which resets lasers and illumination for preview, then turns the torch on.
		/// </summary>
		public void StopLaserMaskTool()
		{
			this.triggerWatcherEnabled = true;
			this.StartLivePreview();
			this.IlluminationTorch = true;
		}
		/// <summary>
		/// Stops preview and trigger polling, snapshots clock, exposure and gain, and switches to
		/// software-triggered capture with auto frame rate off. It sets pixel clock 16, 10 ms
		/// exposure and gain 40, then lights all three lasers with the torch off, ready for
		/// CaptureLaserMaskToolData.
		/// </summary>
		public void SetUpLaserMaskTool()
		{
			uEye.Error ret;
			this.StopLivePreview();
			this.triggerWatcherEnabled = false;
			this.savedExposure = Double.NaN;
			this.savedGain = 0;
			this.driver.GetPixelClock(ref this.savedPixelClock);			// Store the current pixel clock
			this.driver.GetExposure(ref this.savedExposure);				// Store the current exposure
			this.savedGain = (int) this.driver.SetHardwareGain(IS_GET_CURRENT_VALUE, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);	// Store the current gain value

			this.SetupImageCapture();
			IS_RECT origAoi = new IS_RECT();
			ret = this.driver.GetAOI(ref origAoi);
				
			double val = 0;
			double dummy = Double.NaN;
			ret =this.driver.SetAutoParameter(IS_SET_ENABLE_AUTO_FRAMERATE, ref val, ref dummy);

			const int gain = 40;		// Hardware gain to apply to image 40/100 = 0.4
			const double exposure = 10;		// Exposure time of 10ms

			// Establish required camera parameters having aborted the live preview
			ret = this.driver.SetPixelClock(16);
			CheckResult(ret);
			int restoreGain = 0;	// Some variable to store gain value in
			this.driver.SetExposure(exposure);
			this.driver.SetHardwareGain(gain, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
			restoreGain = (int) this.driver.SetHardwareGain(IS_GET_CURRENT_VALUE, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);

			// Turn on all 3 lasers only and disable the illumination leds
			Lasers = 7;
			IlluminationTorch = false;
		}

		/// <summary>
		/// Reads the trigger input through the driver's trigger-status query; a status of 0 counts
		/// as pressed.
		/// </summary>
		public bool IsTriggerPressed
		{
			get
			{
				int value = (int)this.driver.SetExternalTrigger(IS_GET_TRIGGER_STATUS);
				return value == 0;
			}
		}

		public override int Priority => 10;

		public override bool Present => this.present;

		public override bool Connected => this.driver.IsOpen();

		public override Version DriverVersion => this.driver.Version;

		public override bool HasPreviewVideo => true;

		internal override void SetPresent(bool state)
		{
			this.present = state;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Driver results checked in this class pass through here, so the ignoreErrors flag set by
		/// Close applies to them.
		/// </summary>
		private void CheckResult(uEye.Error ret)
		{
			this.driver.CheckResult(ret, this.ignoreErrors);
		}

		/// <summary>
		/// Any exception from reading, checksum checks, version check, deserialisation or the cast
		/// leaves calibrationRecord null instead of failing Open.
		/// </summary>
		private void LoadCalibration()
		{
			try
			{
				this.calibrationRecord = (CalibrationRecord_Star)this.Calibration;
			}
			catch
			{
				this.calibrationRecord = null;
			}

		}

		/// <summary>
		/// Shared preparation before non-preview captures: software trigger, DIB display mode,
		/// RGB24 colour so buffers hold 24-bit pixels, and auto gain and auto shutter switched off
		/// so that manually set exposure and gain stay in force.
		/// </summary>
		private void SetupImageCapture()
		{
			// Ensure the following. Software Trigger Mode activated; 24 bit colour mode; Disable all automatic settings

			uEye.Error ret = this.driver.SetExternalTrigger(IS_SET_TRIGGER_SOFTWARE);
			CheckResult(ret);

			ret = this.driver.SetDisplayMode(IS_SET_DM_DIB);
			CheckResult(ret);

			// Obtain 24 bit colour
			ret = this.driver.SetColorMode(IS_SET_CM_RGB24);
			CheckResult(ret);

			// Disable automatic control of sensor parameters by setting them to zero
			double val = 0; double tmp = Double.NaN;
			driver.SetAutoParameter(IS_SET_ENABLE_AUTO_GAIN, ref val, ref tmp);
			driver.SetAutoParameter(IS_SET_ENABLE_AUTO_SHUTTER, ref val, ref tmp);
		}

		/// <summary>
		/// Allocates a 24-bit driver buffer and makes it the active capture target, so the next
		/// FreezeVideo fills it. The caller owns the result and releases it with FreeImageMem.
		/// </summary>
		private UEYEIMAGE SetImageMem(int width, int height)
		{
			UEYEIMAGE uEyeImage = new UEYEIMAGE();
			uEye.Error ret = uEye.Error.IS_SUCCESS; ;
			ret = driver.AllocImageMem(width, height, 24, ref uEyeImage.pMemory, ref uEyeImage.MemID);
			CheckResult(ret);
			ret = driver.SetImageMem(uEyeImage.pMemory, uEyeImage.MemID);
			CheckResult(ret);

			return uEyeImage;
		}

		/// <summary>
		/// Releases the driver buffer and zeroes both fields, so a preview slot can be allocated
		/// again by StartLivePreview.
		/// </summary>
		private void FreeImageMem(UEYEIMAGE imageMem)
		{
			uEye.Error ret = driver.FreeImageMem(imageMem.pMemory, imageMem.MemID);
			CheckResult(ret);

			imageMem.pMemory = IntPtr.Zero;
			imageMem.MemID = 0;
		}

		/// <summary>
		/// Stores the driver's pixel clock range for the clamp in CaptureSDR; the step interval is
		/// read but not kept.
		/// </summary>
		private void GetMinMaxPixelClock()
		{
			uint min = 0;
			uint max = 0;
			uint interval = 0;

			uEye.Error ret = driver.GetPixelClockRange(ref min, ref max, ref interval);
			CheckResult(ret);

			this.minPixelClock = min;
			this.maxPixelClock = max;
		}

		/// <summary>
		/// Searches for a master gain at a fixed 5 ms exposure and clock 6 so that the brightest
		/// red pixel in a small central AOI lands between 200 and 254. It then applies 1.2 times
		/// that gain, clamped, and reads back laserGain and laserExposure. uEyeImage must already
		/// be the active buffer sized to the AE frame. The loop stops on success, after 6 adjusted
		/// frames, at a gain limit that cannot help, or after 3 failed captures.
		/// </summary>
		private unsafe void GetLaserFrameAE(UEYEIMAGE uEyeImage, double gamma)
		{
			int gain;
			int restoreGain;
			int newGain = 0;
			uEye.Error ret;

			// Initial settings
			const int maxIterations = 6;
			const bool verbose = true;

			var sw = new Stopwatch();
			sw.Start();

			// --------------- LASER GAIN AUTO EXPOSURE BEGINS HERE -------------
			if (verbose)
				log.DebugFormat("  Begin laser AE");

			// Inquiring with 0 and 100 yields the master gain factors at the two ends of the gain
			// setting range; every gain written below is clamped into [gainStart, gainEnd].
			int gainStart = (int)this.driver.SetHWGainFactor(IS_INQUIRE_MASTER_GAIN_FACTOR, 0);
			int gainEnd = (int)this.driver.SetHWGainFactor(IS_INQUIRE_MASTER_GAIN_FACTOR, 100);

			// The AE frame is the sensor divided by 4 and then by 2: a 2048x1536 sensor gives
			// 256x192. The AOI centres it in half-size coordinates, X = 2048/2/2 - 256/2 = 384 and
			// Y = 1536/2/2 - 192/2 = 288.
			var frameBuffer = new Frame(this.sensorSize.Width / AE_AOIfactor / AE_decimationFactor, this.sensorSize.Height / AE_AOIfactor / AE_decimationFactor);

			// Set up AOI for AE 
			IS_RECT aeAoi = new IS_RECT
			{
				X = (this.sensorSize.Width / 2 / AE_decimationFactor) - (this.sensorSize.Width / AE_AOIfactor / AE_decimationFactor / 2),
				Y = (this.sensorSize.Height / 2 / AE_decimationFactor) - (this.sensorSize.Height / AE_AOIfactor / AE_decimationFactor / 2),
				Width = frameBuffer.Image.Width,
				Height = frameBuffer.Image.Height
			};
			this.driver.SetAOI(aeAoi);

			// Switch to AE settings
			IlluminationTorch = false;

			this.driver.SetEdgeEnhancement(laser_EdgeEnhancement);
			this.driver.SetPixelClock(AE_laser_clock);
			this.driver.SetExposure(AE_laser_exposure);

			gain = gainStart;
			this.driver.SetHWGainFactor(IS_SET_MASTER_GAIN_FACTOR, gain);

			byte redMax = 0;
			int iterations = 0;
			int failureCount = 0;

			bool done = false;
			while ((!done) && (failureCount < 3))
			{
				ret = this.driver.FreezeVideo(1);

				if (ret != uEye.Error.IS_SUCCESS)
				{
					failureCount++;
				}
				else
				{

					this.driver.CopyImageMem(uEyeImage.pMemory, uEyeImage.MemID, frameBuffer.Image.Buffer);
					var img = frameBuffer.Image;
					// The scan skips row 0 and column 0 and stops at the first pixel with value
					// 255.
					redMax = 0;
					// Compute the maximum pixel value in the frame data associated with the red emitters
					for (int y = 1; y < img.Height; y++)
					{
						for (int x = 1; x < img.Width; x++)
						{
							byte tmp = img[y][x].r;
							if (tmp > redMax)
							{
								redMax = tmp;
								if (redMax == 255)
									break;
							}
						}
						if (redMax == 255)
							break;
					}

					if (redMax == 0)
					{
						redMax = 128;
					}

					// At 255 and minimum gain the loop ends; otherwise gain drops to a quarter.
					// Below 200 at maximum gain the loop ends; otherwise gain scales by
					// (250/redMax)^gamma, so with gamma 1, gain 100 and redMax 125 it becomes 200.
					// Between 200 and 254 the gain is kept.
					newGain = gain;

					// Image too bright, if gain were higher we can start reducing gain
					if (redMax == 255)
					{
						// Over exposed, gain is already minimised, all done...
						if (gain == gainStart)
						{
							if (!verbose)
								break;

							log.DebugFormat("  Laser AE iteration #{0} redMax {1} currentGain: {2:0.00} Saturated -> break out of laser AE loop", iterations, redMax, gain / 100.0);

							break;
						}
						else
						{
							newGain = gain / 4;
						}
					}
					else if (redMax < AE_laser_threshold)     // Image too dark, if greater gain is available, increase gain
					{
						if (gain == gainEnd)
						{
							if (!verbose)
								break;
							log.DebugFormat("  Laser AE iteration #{0} redMax {1} currentGain: {2:0.00}.  No more gain left -> break out of laser AE loop", iterations, redMax, gain / 100.0);
							break;
						}
						else
						{
							newGain = (int)Math.Round(gain * Math.Exp(gamma * (Math.Log(AE_laser_targetRedMax) - Math.Log(redMax))));
						}
					}

					// Need to block out attempts to write values outside permissible gain range
					newGain = Math.Min(gainEnd, Math.Max(gainStart, newGain));

					// Apply the gain change, it is also used for the next capture
					this.driver.SetHWGainFactor(IS_SET_MASTER_GAIN_FACTOR, newGain);

					// The gain the camera actually accepted is read back and becomes the base for
					// the next pass and for the final boost.
					restoreGain = (int)this.driver.SetHWGainFactor(IS_GET_MASTER_GAIN_FACTOR, IS_IGNORE_PARAMETER);

					if (verbose)
						log.DebugFormat("  Laser AE iteration #{0} redMax {1} initialGain: {2:0.00} targetGain: {3:0.00} newGain: {4:0.00}", iterations, redMax, gain / 100.0, newGain / 100.0, restoreGain / 100.0);

					gain = restoreGain;
					iterations++;

					// Success needs a maximum within [200, 254]; failed captures raise
					// failureCount but do not count as iterations.
					done = ((redMax >= AE_laser_threshold) && (redMax < 255)) || iterations == maxIterations;
				}
			}

			// If the frame is still saturated at minimum gain the boost is skipped; otherwise, for
			// example, gain 200 becomes 240 before clamping.
			if ((gain == gainStart) && (redMax == 255))
			{
				newGain = gain;
			}
			else
			{
				newGain = (int)Math.Round(AE_laser_boostFactor * gain); // Exploits a slightly higher gain to ensure we don't underexpose 
			}
			newGain = Math.Min(gainEnd, Math.Max(gainStart, newGain));
			this.driver.SetHWGainFactor(IS_SET_MASTER_GAIN_FACTOR, newGain);

			// Determine useful gain parameters.

			laserGain = (int)this.driver.SetHWGainFactor(IS_GET_MASTER_GAIN_FACTOR, IS_IGNORE_PARAMETER);
			this.driver.GetExposure(ref laserExposure);

			if (verbose)
				log.DebugFormat("  Laser AE Final - Exp: {0:0.000} ms targetGain: {1:0.00} actualGain: {2:0.00} Duration: {3} ms", laserExposure, newGain / 100.0, laserGain / 100.0, sw.ElapsedMilliseconds);
		}

		/// <summary>
		/// Lets the camera's auto gain settle over three flash-lit captures at a fixed exposure set
		/// from powerFrequency, with lasers and torch off. It then switches auto gain and shutter
		/// off and reads back the resulting textureExposure and textureGain for CaptureSDR. The
		/// captures use whatever buffer and AOI GetLaserFrameAE left active, and capture failures
		/// there are not checked. The pixel clock returns to currentPixelClock at the end.
		/// </summary>
		private void GetTextureFrameAE()
		{
			double dummy = Double.NaN;
			uEye.Error ret;

			var sw = new Stopwatch();
			sw.Start();

			// --------------- TEXTURE AUTO EXPOSURE BEGINS HERE -------------
			log.DebugFormat("  Begin texture AE");
			// Size of kernel for edge enhancement algorithm, if available.
			// Valid values range from 0: lowest, to 3: highest
			this.driver.SetEdgeEnhancement(texture_EdgeEnhancement);

			this.Lasers = 0;
			// Set pixel clock
			ret = this.driver.SetPixelClock(AE_texture_clock);
			CheckResult(ret);

			// Set exposure
			double target_exposure_ms = 50.0;
			double dExp = -1;

			// Set the maximum automatic exposure and read back the value the camera accepted
			this.driver.SetAutoParameter(IS_SET_AUTO_SHUTTER_MAX, ref target_exposure_ms, ref dummy);
			// The camera may adjust the requested 50 ms auto-shutter limit, so the accepted value
			// is read into dExp for the log.
			this.driver.SetAutoParameter(IS_GET_AUTO_SHUTTER_MAX, ref dExp, ref dummy);
			log.DebugFormat("  Texture AE requested max exposure: {0:0.000} ms, actual max exposure: {1:0.000} ms (AE local timer: {2} ms)", target_exposure_ms, dExp, sw.ElapsedMilliseconds);

			// Set initial hardware gain
			this.driver.SetHardwareGain(5, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
			int restoreGain;

			// Set initial exposure
			switch (powerFrequency)
			{
				case 50:
					textureExposure = 1000.0 / 100.0;
					break;
				case 60:
				default:
					textureExposure = 1000.0 / 120.0;
					break;
			}
			double exposureMs = 0;
			this.driver.SetExposure(textureExposure);
			this.driver.GetExposure(ref exposureMs);

			// Enable automatic gain for the flash captures
			double enable = 1;
			// Only auto gain is enabled, so the exposure set above stays fixed while the gain
			// adapts to the flash.
			ret = this.driver.SetAutoParameter(IS_SET_ENABLE_AUTO_GAIN, ref enable, ref dummy);
			CheckResult(ret);

			// Determine actual values for initial Exposure and HardwareGain for debugging
			restoreGain = (int)this.driver.SetHardwareGain(IS_GET_CURRENT_VALUE, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
			log.DebugFormat("  Texture AE initial conditions - Exp: {0:0.000} ms, Gain: {1:0.00} (AE local timer: {2} ms)", exposureMs, (int)this.driver.SetHWGainFactor(IS_INQUIRE_MASTER_GAIN_FACTOR, restoreGain) / 100.0, sw.ElapsedMilliseconds);

			// Capture a few frames with the flash so the automatic control can settle.
			this.IlluminationTorch = false;
			this.IlluminationFlash = true;
			for (int i = 0; i < 3; i++)
				ret = this.driver.FreezeVideo(1);

			this.IlluminationFlash = false;

			// Disable automatic control of sensor parameters by setting them to zero

			enable = 0.0;
			// Auto shutter is switched off along with auto gain, and the exposure and gain the
			// camera ended with become the texture settings.
			this.driver.SetAutoParameter(IS_SET_ENABLE_AUTO_GAIN, ref enable, ref dummy);
			this.driver.SetAutoParameter(IS_SET_ENABLE_AUTO_SHUTTER, ref enable, ref dummy);
			// Retrieve Exposure
			this.driver.GetExposure(ref textureExposure);

			// Retrieve Gain
			textureGain = (int)this.driver.SetHardwareGain(IS_GET_CURRENT_VALUE, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
			ret = this.driver.SetPixelClock(this.currentPixelClock);
			CheckResult(ret);

			log.DebugFormat("  Texture AE Final settings - Exp: {0:0.000} ms, Gain: {1:0.00} Duration: {2} ms", textureExposure, (int)this.driver.SetHWGainFactor(IS_INQUIRE_MASTER_GAIN_FACTOR, textureGain) / 100.0, sw.ElapsedMilliseconds);

		}


		/// <summary>
		/// Snapshots the exposure and gain the preview's auto control has settled on. It must run
		/// before StopLivePreview so that RestorePreviewSettings and the capture routines can
		/// reapply them.
		/// </summary>
		private void SavePreviewSettings()
		{
			this.driver.GetExposure(ref previewExposure);
			this.previewGain = (int) this.driver.SetHardwareGain(IS_GET_CURRENT_VALUE, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
		}

		/// <summary>
		/// Resets the AOI to a half-sensor-size rectangle at the origin. It reapplies the saved
		/// exposure only when it is neither NaN nor 0, and the saved gain only within 0 to 100.
		/// </summary>
		private void RestorePreviewSettings()
		{
			IS_RECT aoiRect = new IS_RECT
			{
				X = 0,
				Y = 0,
				Width  = this.sensorSize.Width / 2,
				Height = this.sensorSize.Height / 2
			};

			this.driver.SetAOI(aoiRect);

			if (!double.IsNaN(previewExposure) && previewExposure != 0)
			{
				this.driver.SetExposure(previewExposure);
			}

			if (previewGain >= 0 && previewGain <= 100)
			{
				this.driver.SetHardwareGain(previewGain, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
			}
		}

		/// <summary>
		/// Produces a full scan record. It first resets currentPixelClock to the default clamped
		/// into the camera's range: a default of 30 with a range of 5-24 gives 24. It then saves
		/// preview settings, stops preview, runs laser AE and texture AE, and captures single-laser
		/// and all-laser frames, zoomed laser frames around the calibrated laser intersection, and
		/// a full-resolution flash texture. Pixels are copied out only after all captures. The
		/// finally frees every driver buffer and returns to preview, reopening the camera if
		/// needed.
		/// </summary>
		public override SDR CaptureSDR()
		{
			bool fixedExp = true;

			Rectangle gridRect = new Rectangle();

			int exposureSubSampling = 8;    // Subsampling mechanism to apply to auto exposure laser frame
			int gridAoiSubSampling = 1;    // Subsampling mechanism to apply to main grid AOI frame

			int exposureWindow_w, exposureWindow_h, gridAoi_w, gridAoi_h;
			int exposure_ss;     // Sub sampling

			SDR_CompositeAllStar sdr = null;

			// Clamp the default pixel clock to the camera's range
			this.currentPixelClock = defaultPixelClock.Clamp(minPixelClock, maxPixelClock);

			Frame textureFrame = null;
			Frame laser1Frame = null;
			Frame laser2Frame = null;
			Frame laser3Frame = null;
			Frame laser123Frame = null;
			Frame laser1ZoomFrame = null;
			Frame laser2ZoomFrame = null;
			Frame laser3ZoomFrame = null;
			Frame textureZoomFrame = null;

			// Allocate laser images
			UEYEIMAGE imageMemAEUeye = null;
			UEYEIMAGE imageMemTextureUeye = null;
			UEYEIMAGE imageMemLaser1Ueye = null;
			UEYEIMAGE imageMemLaser2Ueye = null;
			UEYEIMAGE imageMemLaser3Ueye = null;
			UEYEIMAGE imageMemLaser123Ueye = null;
			UEYEIMAGE imageMemLaser1ZoomUeye = null;
			UEYEIMAGE imageMemLaser2ZoomUeye = null;
			UEYEIMAGE imageMemLaser3ZoomUeye = null;
			UEYEIMAGE imageMemTextureZoomUeye = null;

			try
			{

				var sw = new Stopwatch();
				sw.Start();

				log.Debug("Starting Image Capture");

				// Gamma setting to write to the SDR
				double gamma = (int)this.driver.SetGamma(IS_GET_CURRENT_VALUE) / 100.0;


				// Gamma, read just above, and the white balance gains come back from the query
				// codes scaled by 100, so 160 is stored as 1.6.
				double redGain = (int)this.driver.SetHWGainFactor(IS_GET_RED_GAIN_FACTOR, 0) / 100.0;
				double greenGain = (int)this.driver.SetHWGainFactor(IS_GET_GREEN_GAIN_FACTOR, 0) / 100.0;
				double blueGain = (int)this.driver.SetHWGainFactor(IS_GET_BLUE_GAIN_FACTOR, 0) / 100.0;

				int currentConverterMode = -1;
				int defaultConverterMode = -1;
				int supportedConverterModes = -1;
				this.driver.GetColorConverter((int)this.driver.SetColorMode(IS_GET_CURRENT_VALUE), ref currentConverterMode, ref defaultConverterMode, ref supportedConverterModes);

				// DeBayerLength in the frame metadata is 3 for the software 3x3 converter and 5
				// for any other mode.
				int deBayerLength = currentConverterMode == IS_CONV_MODE_SOFTWARE_3X3 ? 3 : 5;

				// Grid frames are a quarter of the sensor in each direction, the all-lasers frame
				// half, and the zoom frames an eighth: a 2048x1536 sensor gives 512x384, 1024x768
				// and 256x192.
				gridAoi_w = this.sensorSize.Width / 4; gridAoi_h = this.sensorSize.Height / 4;
				int gridAoiSubSamplingFactor = IS_SUBSAMPLING_4X; // Sub sampling mode of 4x

				exposureWindow_w = this.sensorSize.Width / 2; exposureWindow_h = this.sensorSize.Height / 2;
				int exposureAE_subSamplingFactor = IS_SUBSAMPLING_2X;     // Sub sampling mode of 2x

				int finalSdrSize_w = this.sensorSize.Width / exposureSubSampling / gridAoiSubSampling;
				int finalSdrSize_h = this.sensorSize.Height / exposureSubSampling / gridAoiSubSampling;

				// gridAoiSubSampling is 1, so the zoom captures use the no-subsampling code; the 2
				// and 4 branches map those factors to the driver's codes.
				exposure_ss = 0;
				if (gridAoiSubSampling == 1)
				{
					exposure_ss = IS_SUBSAMPLING_DISABLE;
				}
				else if (gridAoiSubSampling == 2)
				{
					exposure_ss = IS_SUBSAMPLING_2X;
				}
				else if (gridAoiSubSampling == 4)
				{
					exposure_ss = IS_SUBSAMPLING_4X;
				}

				Size exposureSourceSize = new Size(this.sensorSize.Width / exposureSubSampling, this.sensorSize.Height / exposureSubSampling);

				// Disable Live Preview
				this.triggerWatcherEnabled = false;
				// Preview exposure and gain are read while the preview's auto control is still
				// active, before StopLivePreview frees the preview buffers.
				this.SavePreviewSettings();
				this.StopLivePreview();

				// Prepare the camera
				this.SetupImageCapture();
				log.DebugFormat("  Finished Camera Setup - Timer: {0} ms", sw.ElapsedMilliseconds);

				// Allocate image buffer for the full frame images.

				textureFrame = new Frame(this.sensorSize.Width, this.sensorSize.Height);
				laser1Frame = new Frame(gridAoi_w, gridAoi_h);
				laser2Frame = new Frame(gridAoi_w, gridAoi_h);
				laser3Frame = new Frame(gridAoi_w, gridAoi_h);
				laser123Frame = new Frame(exposureWindow_w, exposureWindow_h);
				laser1ZoomFrame = new Frame(exposureSourceSize.Width / gridAoiSubSampling, exposureSourceSize.Height / gridAoiSubSampling);
				laser2ZoomFrame = new Frame(exposureSourceSize.Width / gridAoiSubSampling, exposureSourceSize.Height / gridAoiSubSampling);
				laser3ZoomFrame = new Frame(exposureSourceSize.Width / gridAoiSubSampling, exposureSourceSize.Height / gridAoiSubSampling);
				textureZoomFrame = new Frame(finalSdrSize_w, finalSdrSize_h);

				// This buffer becomes the active capture target for both GetLaserFrameAE and
				// GetTextureFrameAE.
				imageMemAEUeye = this.SetImageMem(this.sensorSize.Width / AE_AOIfactor / AE_decimationFactor, this.sensorSize.Height / AE_AOIfactor / AE_decimationFactor);  // Laser exposure control

				var start = sw.ElapsedMilliseconds;
				this.GetLaserFrameAE(imageMemAEUeye, 1.0); // Setup/override image pointers

				// This is a time hack for now. Not ideal. this sits in GetLaserFrameAE

				var laserHackTime = (sw.ElapsedMilliseconds - start) / 1000.0;

				log.DebugFormat("  Finished Laser AE - Timer: {0} ms", sw.ElapsedMilliseconds);

				start = sw.ElapsedMilliseconds;
				// Call get texture frame - master gain factor controls gains to standard global parameters w.r.t. remaining two colour channels
				// Texture exposure is controlled by explicit setting of exposure time within this function call and will override intialExposure width 
				// the captured value mid algorithm.
				this.GetTextureFrameAE();

				var textureTime = (sw.ElapsedMilliseconds - start) / 1000.0;
				log.DebugFormat("  Finished Texture AE - Timer: {0} ms", sw.ElapsedMilliseconds);

				log.DebugFormat("  Starting frame captures Timer: {0} ms", sw.ElapsedMilliseconds);

				log.DebugFormat("  Pixel clock: {0} MHz", this.currentPixelClock);

				// Grid capture with acquisition mode set to
				this.driver.SetSubSampling(gridAoiSubSamplingFactor);

				// Set Grid parameters 
				IS_RECT gridAoiRect = new IS_RECT
				{
					X = 0,
					Y = 0,
					Width = this.sensorSize.Width / 4,
					Height = this.sensorSize.Height / 4
				};

				this.driver.SetAOI(gridAoiRect);
				try
				{
					// This is the trick that we're doing - because there isn't a per laser PixelClock/Exposure camera APIs,
					// that we can call after the camera has forked off to do the capture, we set the state to the correct
					// on completion of each laser capture. see below.
					this.driver.SetEdgeEnhancement(laser_EdgeEnhancement);
					// Laser exposure and gain are reapplied because GetTextureFrameAE left the
					// texture values active.
					this.driver.SetExposure(laserExposure);
					this.driver.SetHWGainFactor(IS_SET_MASTER_GAIN_FACTOR, laserGain);

					bool flashEnable = false;
					// Each CaptureFrame allocates a new driver buffer, makes it active and
					// captures into it, so the laser mask must be set before the call.
					this.Lasers = 1; // On during capture
					this.maxFrameCaptureRetries = 2;
					imageMemLaser1Ueye = this.CaptureFrame("Laser 1", sw, gamma, redGain, greenGain, blueGain, laserHackTime, deBayerLength, flashEnable, laser1Frame);
					// The offsets are half a pixel in normalised units of the frame: 0.5/512 ≈
					// 0.00098 for a 512-wide frame.
					laser1Frame.DecimationFactor = 4;
					laser1Frame.RoiUlhHorizontalOffset = 0.5 / laser1Frame.Image.Width;
					laser1Frame.RoiUlhVerticalOffset = 0.5 / laser1Frame.Image.Height;

					this.Lasers = 2; // On during capture
					imageMemLaser2Ueye = this.CaptureFrame("Laser 2", sw, gamma, redGain, greenGain, blueGain, laserHackTime, deBayerLength, flashEnable, laser2Frame);
					laser2Frame.DecimationFactor = 4;
					laser2Frame.RoiUlhHorizontalOffset = 0.5 / laser2Frame.Image.Width;
					laser2Frame.RoiUlhVerticalOffset = 0.5 / laser2Frame.Image.Height;

					this.Lasers = 4; // On during capture
					imageMemLaser3Ueye = this.CaptureFrame("Laser 3", sw, gamma, redGain, greenGain, blueGain, laserHackTime, deBayerLength, flashEnable, laser3Frame);
					laser3Frame.DecimationFactor = 4;
					laser3Frame.RoiUlhHorizontalOffset = 0.5 / laser3Frame.Image.Width;
					laser3Frame.RoiUlhVerticalOffset = 0.5 / laser3Frame.Image.Height;

					// All three lasers together are captured with 2x subsampling into the
					// half-size frame.
					this.Lasers = 7; // On during capture
					this.driver.SetSubSampling(exposureAE_subSamplingFactor);

					// Capture Exposure frame: Subsampling will be switched to factor of 2;

					imageMemLaser123Ueye = this.CaptureFrame("Laser 123", sw, gamma, redGain, greenGain, blueGain, laserHackTime, deBayerLength, flashEnable, laser123Frame);
					laser123Frame.DecimationFactor = 2;
					laser123Frame.RoiUlhHorizontalOffset = 0.5 / laser123Frame.Image.Width;
					laser123Frame.RoiUlhVerticalOffset = 0.5 / laser123Frame.Image.Height;


					// For focussing in on the laser intensities, we estimate a focus frame of interest

					int laser123W = this.sensorSize.Width / gridAoiSubSampling;
					int laser123H = this.sensorSize.Height / gridAoiSubSampling;

					// The zoom window is centred on the lens-mapped laser intersection, with 0.5
					// as the sensor centre. On a 2048x1536 sensor with the point at (0.6, 0.45),
					// xCent = round(204.8) = 205 and yCent = round(-76.8) = -77, giving X = (2048
					// - 256)/2 + 205 = 1101 and Y = (1536 - 192)/2 - 77 = 595.
					vector laserIntersectionPoint = calibrationRecord.LaserIntersectionPoint;
					laserIntersectionPoint = calibrationRecord.LensMapping(laserIntersectionPoint);

					int xCent = (int)Math.Round((laserIntersectionPoint.x - 0.5) * laser123W);
					int yCent = (int)Math.Round((laserIntersectionPoint.y - 0.5) * laser123H);

					gridAoiRect.X = ((laser123W - (laser123W / exposureSubSampling)) / 2) + (xCent);
					gridAoiRect.Y = ((laser123H - (laser123H / exposureSubSampling)) / 2) + (yCent);

					// Forces even coordinates by truncating division, so 1101 becomes 1100 and 595
					// becomes 594.
					gridAoiRect.X = 2 * (gridAoiRect.X / 2);
					gridAoiRect.Y = 2 * (gridAoiRect.Y / 2);

					gridAoiRect.Width = laser123W / exposureSubSampling;
					gridAoiRect.Height = laser123H / exposureSubSampling;

					gridRect.X = gridAoiRect.X;
					gridRect.Y = gridAoiRect.Y;
					gridRect.Width = gridAoiRect.Width;
					gridRect.Height = gridAoiRect.Height;

					// exposure_ss is the no-subsampling code, so the zoom frames are read at
					// native resolution.
					this.driver.SetSubSampling(exposure_ss);

					this.driver.SetAOI(gridAoiRect);
					this.maxFrameCaptureRetries = 2;

					// Capture Laser 1 frame

					this.Lasers = 1; // On during capture

					imageMemLaser1ZoomUeye = this.CaptureFrame("Laser 1 ZOOM", sw, gamma, redGain, greenGain, blueGain, laserHackTime, deBayerLength, flashEnable, laser1ZoomFrame);
					laser1ZoomFrame.DecimationFactor = gridAoiSubSampling;
					// Zoom offsets are the window position plus half a pixel, normalised by the
					// full sensor size: (1100 + 0.5)/2048 ≈ 0.537.
					laser1ZoomFrame.RoiUlhHorizontalOffset = (gridAoiRect.X + 0.5) / laser123W;
					laser1ZoomFrame.RoiUlhVerticalOffset = (gridAoiRect.Y + 0.5) / laser123H;

					// Capture Laser 2 frame
					this.Lasers = 2; // On during capture

					imageMemLaser2ZoomUeye = this.CaptureFrame("Laser 2 ZOOM", sw, gamma, redGain, greenGain, blueGain, laserHackTime, deBayerLength, flashEnable, laser2ZoomFrame);
					laser2ZoomFrame.DecimationFactor = gridAoiSubSampling;
					laser2ZoomFrame.RoiUlhHorizontalOffset = (gridAoiRect.X + 0.5) / laser123W;
					laser2ZoomFrame.RoiUlhVerticalOffset = (gridAoiRect.Y + 0.5) / laser123H;


					// Capture Laser 3 frame
					this.Lasers = 4; // On during capture
					imageMemLaser3ZoomUeye = this.CaptureFrame("Laser 3 ZOOM", sw, gamma, redGain, greenGain, blueGain, laserHackTime, deBayerLength, flashEnable, laser3ZoomFrame);
					laser3ZoomFrame.DecimationFactor = gridAoiSubSampling;
					laser3ZoomFrame.RoiUlhHorizontalOffset = (gridAoiRect.X + 0.5) / laser123W;
					laser3ZoomFrame.RoiUlhVerticalOffset = (gridAoiRect.Y + 0.5) / laser123H;

					// Turn off all lasers. Restore settings to accomodate texture parameters.
					this.Lasers = 0;
					// Texture edge enhancement and exposure are applied here; the AOI stays the
					// zoom window until it is reset below.
					this.driver.SetEdgeEnhancement(texture_EdgeEnhancement);
					this.driver.SetExposure(textureExposure);
					this.driver.SetSubSampling(IS_SUBSAMPLING_DISABLE);

					// Update gridAoiRect configurations
					if (!fixedExp)
					{
						// This zoom texture capture runs only when fixedExp is false. fixedExp is
						// set true at the top of this method, so the zoom texture is instead
						// cropped from the full texture after copying.
						int xCentreTmp = (int)Math.Round((laserIntersectionPoint.x - 0.5) * this.sensorSize.Width);
						int yCentreTmp = (int)Math.Round((laserIntersectionPoint.y - 0.5) * this.sensorSize.Height);

						gridAoiRect.X = ((this.sensorSize.Width - (this.sensorSize.Width / exposureSubSampling)) / 2) + (xCentreTmp);
						gridAoiRect.Y = ((this.sensorSize.Height - (this.sensorSize.Height / exposureSubSampling)) / 2) + (yCentreTmp);

						gridAoiRect.X = 2 * (gridAoiRect.X / 2);
						gridAoiRect.Y = 2 * (gridAoiRect.Y / 2);

						gridRect.X = gridAoiRect.X;
						gridRect.Y = gridAoiRect.Y;

						gridRect.Width = this.sensorSize.Width / exposureSubSampling;
						gridRect.Height = this.sensorSize.Height / exposureSubSampling;

						gridAoiRect.Width = this.sensorSize.Width / exposureSubSampling;
						gridAoiRect.Height = this.sensorSize.Height / exposureSubSampling;

						this.driver.SetAOI(gridAoiRect);
						// Reapply gain now that values have reset.

						this.driver.SetHardwareGain(textureGain, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);
						flashEnable = true;
						maxFrameCaptureRetries = 1;

						imageMemTextureZoomUeye = this.CaptureFrame("Texture ZOOM", sw, gamma, redGain, greenGain, blueGain, textureTime, deBayerLength, flashEnable, textureZoomFrame);
						textureZoomFrame.DecimationFactor = 1;
						textureZoomFrame.RoiUlhHorizontalOffset = (gridAoiRect.X + 0.5) / laser123W;
						textureZoomFrame.RoiUlhVerticalOffset = (gridAoiRect.Y + 0.5) / laser123H;

					}


					// Reset main grid AOI
					flashEnable = false;
					// Full-sensor AOI, no subsampling, texture settings, lasers off and flash on
					// for the final texture frame.
					gridAoiRect.X = 0;
					gridAoiRect.Y = 0;
					gridAoiRect.Width = this.sensorSize.Width;
					gridAoiRect.Height = this.sensorSize.Height;
					this.driver.SetAOI(gridAoiRect);
					this.driver.SetEdgeEnhancement(texture_EdgeEnhancement);
					this.driver.SetExposure(textureExposure);
					this.driver.SetSubSampling(IS_SUBSAMPLING_DISABLE);
					this.driver.SetHardwareGain(textureGain, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER, IS_IGNORE_PARAMETER);

					flashEnable = true;
					this.Lasers = 0; // Turn all lasers off for texture capture

					// Now do complete AOI captures for full scan data record: Texture

					maxFrameCaptureRetries = 1;

					// For "Texture", CaptureFrame(string) allows one attempt at a pixel clock of
					// 25 or less and two above.
					imageMemTextureUeye = this.CaptureFrame("Texture", sw, gamma, redGain, greenGain, blueGain, textureTime, deBayerLength, flashEnable, textureFrame);
					textureFrame.DecimationFactor = 1;
					textureFrame.RoiUlhHorizontalOffset = 0.5 / textureFrame.Image.Width;
					textureFrame.RoiUlhVerticalOffset = 0.5 / textureFrame.Image.Height;

				}
				catch (CaptureFailedException)
				{
					// Lasers are turned off before the failure propagates; the outer finally still
					// frees the buffers and restarts preview.
					this.Lasers = 0;
					throw;
				}
				OnImageCaptured();

				// Copy images from device memory to host memory

				this.driver.CopyImageMem(imageMemTextureUeye.pMemory, imageMemTextureUeye.MemID, textureFrame.Image.Buffer);
				this.driver.CopyImageMem(imageMemLaser1Ueye.pMemory, imageMemLaser1Ueye.MemID, laser1Frame.Image.Buffer);
				this.driver.CopyImageMem(imageMemLaser2Ueye.pMemory, imageMemLaser2Ueye.MemID, laser2Frame.Image.Buffer);
				this.driver.CopyImageMem(imageMemLaser3Ueye.pMemory, imageMemLaser3Ueye.MemID, laser3Frame.Image.Buffer);
				this.driver.CopyImageMem(imageMemLaser123Ueye.pMemory, imageMemLaser123Ueye.MemID, laser123Frame.Image.Buffer);
				this.driver.CopyImageMem(imageMemLaser1ZoomUeye.pMemory, imageMemLaser1ZoomUeye.MemID, laser1ZoomFrame.Image.Buffer);
				this.driver.CopyImageMem(imageMemLaser2ZoomUeye.pMemory, imageMemLaser2ZoomUeye.MemID, laser2ZoomFrame.Image.Buffer);
				this.driver.CopyImageMem(imageMemLaser3ZoomUeye.pMemory, imageMemLaser3ZoomUeye.MemID, laser3ZoomFrame.Image.Buffer);

				if (fixedExp)
				{
					var textureAoiFrame = textureZoomFrame;
					textureAoiFrame.Image.extractROI(textureFrame.Image, gridRect);

					// Copy metadata. Ensure that texture AOI frame is identical in terms of meta data to the full frame
					textureAoiFrame.copyFrameParameters(textureFrame);

					// Reset inherited values of decimation factor and roi offsets to those of the zoom laser frames
					textureAoiFrame.DecimationFactor = laser1ZoomFrame.DecimationFactor;
					textureAoiFrame.RoiUlhHorizontalOffset = laser1ZoomFrame.RoiUlhHorizontalOffset;
					textureAoiFrame.RoiUlhVerticalOffset = laser1ZoomFrame.RoiUlhVerticalOffset;

					// CaptureDuration of -1.0 identifies a texture AOI extracted from the full frame rather than a zoom texture capture.
					textureAoiFrame.CaptureDuration = -1.0;
				}
				else
				{

					this.driver.CopyImageMem(imageMemTextureZoomUeye.pMemory, imageMemTextureZoomUeye.MemID, textureZoomFrame.Image.Buffer);
				}

				log.DebugFormat("  All frames acquired, creating sdr - Time: {0} ms", sw.ElapsedMilliseconds);

				// Create Scanner Info Structure
				var scannerInfo = new ScannerInfo(this.calibrationRecord.ModelNumber, this.calibrationRecord.RevisionNumber, this.calibrationRecord.SerialNumber, this.DriverVersion.ToString());

				sdr = new SDR_CompositeAllStar(this.calibrationRecord, scannerInfo, textureFrame, laser1Frame, laser2Frame, laser3Frame, laser123Frame, laser1ZoomFrame, laser2ZoomFrame, laser3ZoomFrame, textureZoomFrame, false);
				sdr.CreationDate = DateTime.UtcNow;

				log.DebugFormat("  sdr GUID = {0}", sdr.Guid);

				log.DebugFormat("Completed Image Capture - Time: {0} ms", sw.ElapsedMilliseconds);
			}
			catch (Exception ex)
			{
				log.Error("Image capture failed", ex);
				throw;
			}
			finally
			{
				// Cleanup is guarded. If freeing or restarting preview throws, the camera is
				// closed and reopened; if that also fails, the scanner is reported to the monitor.
				// Errors from cleanup are logged and do not replace the method's own result or
				// exception.
				try
				{
					if (imageMemAEUeye != null) FreeImageMem(imageMemAEUeye);
					if (imageMemLaser1Ueye != null) FreeImageMem(imageMemLaser1Ueye);
					if (imageMemLaser2Ueye != null) FreeImageMem(imageMemLaser2Ueye);
					if (imageMemLaser3Ueye != null) FreeImageMem(imageMemLaser3Ueye);
					if (imageMemLaser123Ueye != null) FreeImageMem(imageMemLaser123Ueye);
					if (imageMemLaser1ZoomUeye != null) FreeImageMem(imageMemLaser1ZoomUeye);
					if (imageMemLaser2ZoomUeye != null) FreeImageMem(imageMemLaser2ZoomUeye);
					if (imageMemLaser3ZoomUeye != null) FreeImageMem(imageMemLaser3ZoomUeye);
					if (imageMemTextureUeye != null) FreeImageMem(imageMemTextureUeye);
					// The texture zoom buffer is allocated only when fixedExp is false.
					if (!fixedExp && imageMemTextureZoomUeye != null) FreeImageMem(imageMemTextureZoomUeye);

					// Frames are disposed only when no record was built; otherwise the returned
					// SDR holds them.
					if (sdr == null)
					{
						if (textureFrame != null) textureFrame.Dispose();
						if (laser1Frame != null) laser1Frame.Dispose();
						if (laser2Frame != null) laser2Frame.Dispose();
						if (laser3Frame != null) laser3Frame.Dispose();
						if (laser123Frame != null) laser123Frame.Dispose();
						if (laser1ZoomFrame != null) laser1ZoomFrame.Dispose();
						if (laser2ZoomFrame != null) laser2ZoomFrame.Dispose();
						if (laser3ZoomFrame != null) laser3ZoomFrame.Dispose();
						if (textureZoomFrame != null) textureZoomFrame.Dispose();
					}

					StartLivePreview();
					this.triggerWatcherEnabled = true;
				}
				catch (Exception ex)
				{
					log.Error("Image capture failed to return to preview mode using existing driver handle", ex);

					try
					{
						this.Reopen();
						StartLivePreview();
						this.triggerWatcherEnabled = true;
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
		/// Calls compile only in DEBUG builds. Replaces each frame's image with a PNG of the
		/// matching name from a fixed local folder; the first missing or unreadable file stops the
		/// rest silently.
		/// </summary>
		[Conditional("DEBUG")]
		private void RestoreSavedFrames( Silhouette.Processing.ScanDataRecord.Frame textureFrame,  Silhouette.Processing.ScanDataRecord.Frame laser1Frame,  Silhouette.Processing.ScanDataRecord.Frame laser2Frame,  Silhouette.Processing.ScanDataRecord.Frame laser3Frame,  Silhouette.Processing.ScanDataRecord.Frame laser123Frame,  Silhouette.Processing.ScanDataRecord.Frame laser1ZoomFrame,  Silhouette.Processing.ScanDataRecord.Frame laser2ZoomFrame,  Silhouette.Processing.ScanDataRecord.Frame laser3ZoomFrame,  Silhouette.Processing.ScanDataRecord.Frame textureZoomFrame)
		{
			string path = string.Format("c:\\tmp\\", "");
			try
			{
				textureFrame.Image = new PixelArray(new Bitmap(path + "textureFrame.png"));
				laser1Frame.Image = new PixelArray(new Bitmap(path + "laser1Frame.png"));
				laser2Frame.Image = new PixelArray(new Bitmap(path + "laser2Frame.png"));
				laser3Frame.Image = new PixelArray(new Bitmap(path + "laser3Frame.png"));
				laser123Frame.Image = new PixelArray(new Bitmap(path + "laser123Frame.png"));
				laser1ZoomFrame.Image = new PixelArray(new Bitmap(path + "laser1ZoomFrame.png"));
				laser2ZoomFrame.Image = new PixelArray(new Bitmap(path + "laser2ZoomFrame.png"));
				laser3ZoomFrame.Image = new PixelArray(new Bitmap(path + "laser3ZoomFrame.png"));
				textureZoomFrame.Image = new PixelArray(new Bitmap(path + "textureZoomFrame.png"));

			}
			catch //Image files not valid or present at /tmp/
			{

			}

		}

		/// <summary>
		/// Calls compile only in DEBUG builds. Overwrites the r, g and b values of each calibration
		/// frame with a stored PNG, over the PNG's size, so each image must be no larger than its
		/// frame; any error stops the copy silently.
		/// </summary>
		[Conditional("DEBUG")]
		private unsafe void RestoreSavedCalibrationFrames(Silhouette.Processing.ScanDataRecord.Frame textureFrame, Silhouette.Processing.ScanDataRecord.Frame laser1Frame, Silhouette.Processing.ScanDataRecord.Frame laser2Frame, Silhouette.Processing.ScanDataRecord.Frame laser3Frame)
		{
			string path = string.Format("c:\\tmp\\", "");
			try
			{
				int y, x;
				PixelArray img = new PixelArray(new Bitmap(path + "cal_texture.png"));
				for (y = 0; y < img.Height; y++)
				{
					for (x = 0; x < img.Width; x++)
					{
						textureFrame.Image[y][x].r = img[y][x].r;
						textureFrame.Image[y][x].g = img[y][x].g;
						textureFrame.Image[y][x].b = img[y][x].b;
					}
				}

				img = new PixelArray(new Bitmap(path + "cal_laser_1.png"));
				for (y = 0; y < img.Height; y++)
				{
					for (x = 0; x < img.Width; x++)
					{
						laser1Frame.Image[y][x].r = img[y][x].r;
						laser1Frame.Image[y][x].g = img[y][x].g;
						laser1Frame.Image[y][x].b = img[y][x].b;
					}
				}

				img = new PixelArray(new Bitmap(path + "cal_laser_2.png"));
				for (y = 0; y < img.Height; y++)
				{
					for (x = 0; x < img.Width; x++)
					{
						laser2Frame.Image[y][x].r = img[y][x].r;
						laser2Frame.Image[y][x].g = img[y][x].g;
						laser2Frame.Image[y][x].b = img[y][x].b;
					}
				}

				img = new PixelArray(new Bitmap(path + "cal_laser_3.png"));
				for (y = 0; y < img.Height; y++)
				{
					for (x = 0; x < img.Width; x++)
					{
						laser3Frame.Image[y][x].r = img[y][x].r;
						laser3Frame.Image[y][x].g = img[y][x].g;
						laser3Frame.Image[y][x].b = img[y][x].b;
					}
				}

			}
			catch //Image files not valid or present at /tmp/
			{

			}

		}

		/// <summary>
		/// Calls compile only in DEBUG builds. Writes every frame as PNG and the SDR itself into a
		/// folder named by the SDR's Guid; IsModified is saved and restored around ToStream, so
		/// writing this copy leaves the record's modified state as it was.
		/// </summary>
		[Conditional("DEBUG")]
		private void SaveCapture(Silhouette.Processing.ScanDataRecord.Frame textureFrame, Silhouette.Processing.ScanDataRecord.Frame laser1Frame, Silhouette.Processing.ScanDataRecord.Frame laser2Frame, Silhouette.Processing.ScanDataRecord.Frame laser3Frame, Silhouette.Processing.ScanDataRecord.Frame laser123Frame,  Silhouette.Processing.ScanDataRecord.Frame laser1ZoomFrame, Silhouette.Processing.ScanDataRecord.Frame laser2ZoomFrame, Silhouette.Processing.ScanDataRecord.Frame laser3ZoomFrame, Silhouette.Processing.ScanDataRecord.Frame textureZoomFrame, SDR_CompositeAllStar sdr)
		{

			string path = string.Format("c:\\tmp\\{0}", sdr.Guid);

			Directory.CreateDirectory(path);


			Bitmap img = textureFrame.Image.ToBitmap();
			img.Save(path + "\\textureFrame.png", System.Drawing.Imaging.ImageFormat.Png);
			img = laser1Frame.Image.ToBitmap();
			img.Save(path + "\\laser1Frame.png", System.Drawing.Imaging.ImageFormat.Png);
			img = laser2Frame.Image.ToBitmap();
			img.Save(path + "\\laser2Frame.png", System.Drawing.Imaging.ImageFormat.Png);
			img = laser3Frame.Image.ToBitmap();
			img.Save(path + "\\laser3Frame.png", System.Drawing.Imaging.ImageFormat.Png);
			img = laser123Frame.Image.ToBitmap();
			img.Save(path + "\\laser123Frame.png", System.Drawing.Imaging.ImageFormat.Png);
			img = laser1ZoomFrame.Image.ToBitmap();
			img.Save(path + "\\laser1ZoomFrame.png", System.Drawing.Imaging.ImageFormat.Png);
			img = laser2ZoomFrame.Image.ToBitmap();
			img.Save(path + "\\laser2ZoomFrame.png", System.Drawing.Imaging.ImageFormat.Png);
			img = laser3ZoomFrame.Image.ToBitmap();
			img.Save(path + "\\laser3ZoomFrame.png", System.Drawing.Imaging.ImageFormat.Png);
			img = textureZoomFrame.Image.ToBitmap();
			img.Save(path + "\\textureZoomFrame.png", System.Drawing.Imaging.ImageFormat.Png);


			bool hold = sdr.IsModified;
			sdr.ToStream(string.Format("{0}\\{1}.sdr", path, sdr.Guid));
			sdr.IsModified = hold;

		}

		/// <summary>
		/// Repeats FreezeVideo into the active buffer while CheckResult throws, logging each failed
		/// attempt, and gives up with an exception after 30 attempts.
		/// </summary>
		private void CaptureCalibrationFrame(string frameType)
		{
			int tryNo = 1;
			int maxTries = 30;

			bool done = false;
			while (!done)
			{
				try
				{
					var ret = this.driver.FreezeVideo(1);
					CheckResult(ret);
					done = true;
				}
				catch (Exception ex)
				{
					log.Error("Calibration " + frameType + " frame capture error on attempt #" + tryNo, ex);
					tryNo++;
				}

				if (tryNo > maxTries)
				{
					throw new Exception("Calibration " + frameType + " frame capture FAILED");
				}
			}
		}

		/// <summary>
		/// Thrown by CaptureFrame(string) once its attempts are used up; CaptureSDR catches it only
		/// to switch the lasers off before rethrowing.
		/// </summary>
		class CaptureFailedException : ApplicationException
		{
			public CaptureFailedException(string ex)
				: base(ex)
			{
				
			}
		}

		/// <summary>
		/// Allocates a new driver buffer of the frame's size, makes it active, and captures with
		/// the torch off and the flash as requested. It then fills the frame's metadata from the
		/// driver's current state and returns the buffer; the caller copies the pixels later and
		/// frees the buffer. The flash is dropped in finally.
		/// </summary>
		private UEYEIMAGE CaptureFrame(string frameName, Stopwatch sw, double gamma, double rGain, double gGain, double bGain, double AEduration, int deBayerLength, bool flashEnable, Silhouette.Processing.ScanDataRecord.Frame frame)
		{
			UEYEIMAGE uEyeImage = this.SetImageMem(frame.Image.Width, frame.Image.Height);

			try
			{
				this.IlluminationTorch = false;
				this.IlluminationFlash = flashEnable;
				frame.CreationDate = DateTime.Now;
				// Times are in seconds from the shared stopwatch; 1234 ms is stored as 1.234.
				frame.CaptureTime = sw.ElapsedMilliseconds / 1000.0;
				this.CaptureFrame(frameName);
				frame.CaptureDuration = sw.ElapsedMilliseconds / 1000.0 - frame.CaptureTime;
				double exposureMs = 0;
				this.driver.GetExposure(ref exposureMs);
				// The driver reports exposure in ms; 12.5 ms is stored as 0.0125.
				frame.ShutterPeriod = (exposureMs / 1000.0);
				frame.MasterGain = (int)this.driver.SetHWGainFactor(IS_GET_MASTER_GAIN_FACTOR, 0) / 100.0;
				frame.LensAperture = lensAperture;
				frame.LensFocalLength = lensFocalLength;
				frame.LensFocalDistance = lensFocalDistance;
				frame.Brightness = brightness;
				frame.Contrast = contrast;
				frame.Saturation = saturation;
				frame.Gamma = gamma;
				frame.RedGain = rGain;
				frame.GreenGain = gGain;
				frame.BlueGain = bGain;
				frame.PreampGain =  preampGain;
				uint edge = 0;
				this.driver.GetEdgeEnhancment(ref edge);
				frame.EdgeEnhancement = (int)edge;
				frame.PixelClock = this.currentPixelClock;
				frame.AutomaticExposureDuration = AEduration;
				frame.DeBayerLength = deBayerLength;
				frame.Exposure = exposure;
				frame.AnalogGain = analogGain;
				frame.DigitalGain = digitalGain;

				// The metadata ShuttP, NIFactor and NILeftOverSize are not set

				int IsBin = (int)this.driver.SetBinning(IS_GET_CURRENT_VALUE);
				int IsSS = (int)this.driver.SetSubSampling(IS_GET_CURRENT_VALUE);
				// No decimation when neither binning nor subsampling is on, decimation when
				// subsampling is on (even with binning), and binning otherwise.
				if (IsBin == IS_BINNING_DISABLE && IsSS ==  IS_SUBSAMPLING_DISABLE)
				{
					frame.DecimationType = DECIMATION_TYPE_NONE;
				}
				else if (IsSS != IS_SUBSAMPLING_DISABLE)
				{
					frame.DecimationType = DECIMATION_TYPE_DECIMATION;
				}
				else
				{
					frame.DecimationType = DECIMATION_TYPE_BINNING;

				}

				frame.SensorWidth = this.sensorSize.Width;
				frame.SensorHeight = this.sensorSize.Height;

				frame.InterpolationFactor = 1; // We do not currently perform any interpolation, maybe in the future
				return uEyeImage;
			}
			finally
			{
				log.DebugFormat("  {1} frame duration: {0} ms", (long)Math.Round(1000.0 * frame.CaptureDuration), frameName);
				this.IlluminationFlash = false;
			}
		}

		/// <summary>
		/// Makes up to three FreezeVideo attempts; for "Texture" it makes one at a pixel clock of
		/// 25 or less and two above. When every attempt fails, the driver's last errors are logged
		/// and CaptureFailedException is thrown.
		/// </summary>
		private void CaptureFrame(string frameType)
		{					
			int tryNo = 3;
			if (frameType == "Texture")
				tryNo = currentPixelClock > 25 ? 2 : 1;

			for (int i = 0; i < tryNo; i++)
			{
				uEye.Error ret = this.driver.FreezeVideo(1);

				if (ret == uEye.Error.IS_SUCCESS)
				{
					return; // Success
				}
				else
				{
					log.DebugFormat("  {0} frame iteration #{1} capture error", frameType, i);
				}
			}

			// Failed, log the camera's last errors
			this.driver.LogLastCameraErrors();
			throw new CaptureFailedException(frameType + " Frame Error - Failed");
		}

		/// <summary>
		/// Maximum sensor width and height reported by the driver's sensor info.
		/// </summary>
		private Size GetSensorSize()
		{
			SENSORINFO sensorInfo = new SENSORINFO();
			uEye.Error ret = this.driver.GetSensorInfo(ref sensorInfo);
			this.CheckResult(ret);

			return new Size(sensorInfo.nMaxWidth, sensorInfo.nMaxHeight);
		}

		/// <summary>
		/// Fires OnTriggerPressed only on a released-to-pressed change between two polls, so a held
		/// trigger fires once; the new state is stored before the event is raised.
		/// </summary>
		private void CheckForTriggerPress()
		{
			var isTriggerPressed = this.IsTriggerPressed;

			if (!this.triggerPreviousState && isTriggerPressed)
			{
				this.triggerPreviousState = isTriggerPressed;
				this.OnTriggerPressed();
			}

			this.triggerPreviousState = isTriggerPressed;
		}

		/// <summary>
		/// Creates the message window and the empty slots only; no driver memory is allocated until
		/// StartLivePreview.
		/// </summary>
		private void InitializeLivePreview()
		{
			this.livePreviewMessageWindow = new LivePreviewMessageWindow(this);
			this.livePreviewImages = new UEYEIMAGE[LIVE_PREVIEW_IMAGE_COUNT]; // Memory allocation for buffer
			for (int i = 0; i < LIVE_PREVIEW_IMAGE_COUNT; i++)
			{
				this.livePreviewImages[i] = new UEYEIMAGE();
			}
		}

		/// <summary>
		/// Puts the camera into preview state. Lasers follow Enabled, the torch is on, binning is
		/// off with 2x subsampling, and the saved exposure and gain are restored. It sets
		/// brightness 100, contrast 215, gamma 1.6, edge enhancement 2, HQ colour correction,
		/// saturation 130 and fixed per-channel hardware gains. Auto gain and shutter are enabled
		/// with a 50 ms cap, while auto white balance is disabled.
		/// </summary>
		private void ConfigureLivePreview()
		{
			uEye.Error ret;

			log.Debug("[CLP] - Entered");

			// Enable lasers, torch led on, disable lending
			log.Debug("[CLP] -      About to set lasers");
			if (this.Enabled)
			{
				this.Lasers = 7;
			}
			else
			{
				this.Lasers = 0;
			}
			
			log.Debug("[CLP] -      Have set lasers");
			log.Debug("[CLP] -      About to set torch");
			this.IlluminationTorch = true;
			log.Debug("[CLP] -      Have set torch");
			log.Debug("[CLP] -      About to set binning");

			// Disable binning
			ret = this.driver.SetBinning(IS_BINNING_DISABLE);
			CheckResult(ret);
			log.Debug("[CLP] -      Have set binning");
			log.Debug("[CLP] -      About to set sub sampling");
			ret = this.driver.SetSubSampling(IS_SUBSAMPLING_2X);
			CheckResult(ret);
			log.Debug("[CLP] -      Have set sub sampling");

			// Reset camera AOI to full-res, and reinstate settings such as exposure time and analog gain
			// if they were valid, that is not NaN or -1.

			RestorePreviewSettings();

			// Improve preview image brightness - the aperture is not control and over saturates some images

			this.driver.SetBrightness(100);
			this.driver.SetContrast(215);
			this.driver.SetGamma(160);		// 160 equates to 1.6
			this.driver.SetEdgeEnhancement(2);

			double[] p1 = new double[] { double.NaN };
			this.driver.SetColorCorrection(IS_CCOR_ENABLE_HQ, ref p1);
			this.driver.SetSaturation(130, 130);

			log.Debug("[CLP] -      About to set hardware gain");
			ret = this.driver.SetHardwareGain(IS_IGNORE_PARAMETER, 1, 0, 10);
			CheckResult(ret);
			log.Debug("[CLP] -      Have set hardware gain");

			log.DebugFormat("  Preview white balance gains : R={0:0.00} G={1:0.00} B={2:0.00}", (int)this.driver.SetHWGainFactor(IS_GET_RED_GAIN_FACTOR, 0) / 100.0, (int)this.driver.SetHWGainFactor(IS_GET_GREEN_GAIN_FACTOR, 0) / 100.0, (int)this.driver.SetHWGainFactor(IS_GET_BLUE_GAIN_FACTOR, 0) / 100.0);

			// Enable auto functionalty to use live preview settings of exposure, gain and white balance.
			double val = 1;
			double dummy = 0;
			this.driver.SetAutoParameter(IS_SET_AUTO_WB_MODE, ref val, ref dummy);

			double autoSpeed = 75;

			this.driver.SetAutoParameter(IS_SET_AUTO_SPEED, ref autoSpeed, ref dummy);

			// Set maximum exposure time at 50ms to limit the lower bound on possible frame rate
			double max_exp_ms = 50;
			this.driver.SetAutoParameter(IS_SET_AUTO_SHUTTER_MAX, ref max_exp_ms, ref dummy);
			// The accepted cap is read back into the same variable for the log.
			this.driver.SetAutoParameter(IS_GET_AUTO_SHUTTER_MAX, ref max_exp_ms, ref dummy);
			log.DebugFormat("  Preview max exposure: {0:0.000} ms", max_exp_ms);

			// Enable auto gain and exposure functionality
			double nEnable = 1;
			// Auto gain and shutter run only during preview; SetupImageCapture switches them off
			// again before captures.
			this.driver.SetAutoParameter(IS_SET_ENABLE_AUTO_GAIN, ref nEnable, ref dummy);
			this.driver.SetAutoParameter(IS_SET_ENABLE_AUTO_SHUTTER, ref nEnable, ref dummy);

			// Disable automatic white balance
			nEnable = 0;
			this.driver.SetAutoParameter(IS_SET_ENABLE_AUTO_WHITEBALANCE, ref nEnable, ref dummy);

			log.InfoFormat("[CLP] - Exited");
		}

		/// <summary>
		/// Does nothing while preview is already on. It reconfigures the camera, allocates five
		/// half-sensor buffers into the driver's ring sequence, and registers the message window
		/// for frame messages, which lead to DrawLivePreview. The timer, whose ticks issue the
		/// preview FreezeVideo calls, is enabled only when preview frames are enabled.
		/// </summary>
		private void StartLivePreview()
		{
			if (!this.livePreviewEnabled)
			{
				this.ConfigureLivePreview();
				int width = sensorSize.Width / 2, height = sensorSize.Height / 2, i = 0;

				// Setting image buffer to sequence mode
				this.driver.ClearSequence();
				// Memory Allocation for buffer
				for (i = 0; i < LIVE_PREVIEW_IMAGE_COUNT; i++)
				{
					this.driver.AllocImageMem(width, height, 24, ref this.livePreviewImages[i].pMemory, ref this.livePreviewImages[i].MemID);
					this.driver.AddToSequence(this.livePreviewImages[i].pMemory, this.livePreviewImages[i].MemID);
				}
				this.driver.EnableMessage(IS_FRAME, this.livePreviewMessageWindow.Handle);

				this.livePreviewEnabled = true;
				
				if (EnableLivePreviewFrames)
				{
					this.timer.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Frees each ring buffer while keeping the slots for the next start; it needs
		/// InitializeLivePreview to have created them.
		/// </summary>
		private void StopLivePreview()
		{
			this.livePreviewEnabled = false;
			if (EnableLivePreviewFrames)
			{
				this.timer.Enabled = false;
			}

			for (int i = 0; i < LIVE_PREVIEW_IMAGE_COUNT; i++)
				this.FreeImageMem(this.livePreviewImages[i]);
		}

		/// <summary>
		/// With preview frames enabled, every fourth tick issues a preview capture while preview is
		/// on, and the trigger is polled when the scanner is enabled and trigger polling is on.
		/// Without preview frames the trigger is polled on every tick. Exceptions are swallowed, so
		/// a failing driver call does not escape the tick handler.
		/// </summary>
		void Timer_Tick(object sender, EventArgs e)
		{
			this.timerCounter++;

			try
			{
				if (EnableLivePreviewFrames)
				{
					if (livePreviewEnabled && (timerCounter % 4) == 0)
					{
						this.driver.FreezeVideo(1);
						timerCounter = 0;
					}
					if (enabled && triggerWatcherEnabled)
					{
						this.CheckForTriggerPress();
					}
				}
				else
				{
					this.CheckForTriggerPress();
				}
			}
			catch
			{
			}
		}


		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(uEyeScanner));

		/// <summary>
		/// Maps a buffer pointer reported by the driver to its preview slot; returns null for any
		/// other pointer.
		/// </summary>
		private UEYEIMAGE FindPreviewImage(IntPtr pBuffer)
		{
			for (int i = 0; i < LIVE_PREVIEW_IMAGE_COUNT; i++)
			{
				if (this.livePreviewImages[i].pMemory == pBuffer)
					return this.livePreviewImages[i];

			}
			return null;
		}

		/// <summary>
		/// Runs only while preview is on and no draw is in progress, and clears livePreviewEnabled
		/// during the draw. It locks the last completed sequence buffer while copying it into a new
		/// half-size frame, then converts that into previewBitmap and passes it to the callback.
		/// Callback errors are swallowed, and finally restores both flags.
		/// </summary>
		private void DrawLivePreview()
		{
			if (livePreviewEnabled && !isDrawingLivePreview)
			{
				try
				{
					livePreviewEnabled = false;
					this.isDrawingLivePreview = true;

					if (this.driver.IsOpen())
					{
						int nNuM = 0;
						IntPtr pMem = IntPtr.Zero;
						IntPtr pLast = IntPtr.Zero;

						this.driver.GetActSeqBuf(ref nNuM, ref pMem, ref pLast);

						if (pMem != IntPtr.Zero)
						{
							//pLast points to the last image captured in the buffer. That's the one we need to display.
							UEYEIMAGE imageMem = this.FindPreviewImage(pLast);
							// An unknown pointer skips the frame, while the finally still restores
							// both flags.
							if (imageMem == null)
								return;

							Silhouette.Processing.ScanDataRecord.Frame drawingImage = null;
							try
							{
								this.driver.LockSeqBuf(-1, pLast);
								drawingImage = new Silhouette.Processing.ScanDataRecord.Frame(sensorSize.Width / 2, sensorSize.Height / 2);
								this.driver.CopyImageMem(imageMem.pMemory, imageMem.MemID, drawingImage.Image.Buffer);
							}
							finally
							{
								this.driver.UnlockSeqBuf(-1, pLast);
							}

							try
							{
								if (drawingImage != null)
								{
									drawingImage.Image.ToBitmap(this.previewBitmap);
									this.frameAvailableCallback(this.previewBitmap);
								}
							}
							catch
							{
							}
							drawingImage.Dispose();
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

		#endregion

		/// <summary>
		/// Builds the three-bit laser mask (laser1 = 1, laser2 = 2, laser3 = 4); lasers 1 and 3
		/// give 5.
		/// </summary>
		public void ShowLasers(bool laser1, bool laser2, bool laser3)
		{
			int lasers = (laser1 ? 1 : 0) | (laser2 ? 2 : 0) | (laser3 ? 4 : 0);

			this.Lasers = (byte)lasers;
		}

		#region Private Properties

		/// <summary>
		/// Low three bits of GPIO bank 0. The setter writes only for bits that differ, one write
		/// per bit: going from 1 to 5 writes once, for bit 2.
		/// </summary>
		private byte Lasers
		{
			get { return GetGPIO_Bank0(7); }
			set
			{
				byte current = this.GetGPIO_Bank0(7);

				this.ConditionallySetLaser(ref current, value, 0);
				this.ConditionallySetLaser(ref current, value, 1);
				this.ConditionallySetLaser(ref current, value, 2);
			}
		}

		/// <summary>
		/// Updates currentState in place so later bits build on it. Each write uses mask 7, so
		/// SetGPIO_Bank0 keeps the LED, torch and charge bits it reads back.
		/// </summary>
		private void ConditionallySetLaser(ref byte currentState, byte value, byte bitNo)
		{
			byte bitMask = (byte)(1 << bitNo);
			if ((currentState & bitMask) != (value & bitMask))
			{
				currentState = (byte)(currentState & (byte) ~bitMask);
				currentState = (byte)(currentState | (value & bitMask));

				log.DebugFormat("SETTING LASER BIT {0} TO {1}", bitNo, (value & bitMask) != 0 ? "on" : "off");
				this.SetGPIO_Bank0(currentState, 0x7);
			}
		}

		public void ShowLeds(bool leftLed, bool rightLed)
		{
			this.IlluminationLeftEnable = leftLed;
			this.IlluminationRightEnable = rightLed;
		}

		private bool IlluminationRightEnable
		{
			get { return (this.GetGPIO_Bank0(8) == 8); }
			set { this.SetGPIO_Bank0(value, 8); }
		}

		private bool IlluminationLeftEnable
		{
			get { return (this.GetGPIO_Bank0(0x10) == 0x10); }
			set { this.SetGPIO_Bank0(value, 0x10); }
		}

		private bool IlluminationCharge
		{
			get { return this.GetGPIO_Bank0(0x80) == 0x80; }
			set { this.SetGPIO_Bank0(value, 0x80); }
		}

		private bool IlluminationTorch
		{
			get { return (this.GetGPIO_Bank0(0x20) == 0x20); }
			set { this.SetGPIO_Bank0(value, 0x20); }
		}

		/// <summary>
		/// Driven by the camera's flash strobe output rather than a GPIO bit: constant high for on
		/// and constant low for off. The getter compares the current strobe mode with constant
		/// high.
		/// </summary>
		private bool IlluminationFlash
		{
			get
			{
				int mode = (int)this.driver.SetFlashStrobe(IS_GET_CURRENT_VALUE, 0);
				return mode == IO_FLASH_MODE_CONSTANT_HIGH;
			}
			set
			{
				this.driver.SetFlashStrobe(value ? IO_FLASH_MODE_CONSTANT_HIGH : IO_FLASH_MODE_CONSTANT_LOW, 0);
			}
		}

		#endregion

		/// <summary>
		/// Control whose window handle StartLivePreview passes to EnableMessage. The driver posts
		/// IS_UEYE_MESSAGE to it, and a frame notification (wParam IS_FRAME) calls DrawLivePreview
		/// unless a draw is already running. Every message is also passed on to the base WndProc.
		/// </summary>
		private class LivePreviewMessageWindow : Control
		{
			private uEyeScanner scanner;

			public LivePreviewMessageWindow(uEyeScanner scanner)
			{
				this.scanner = scanner;
			}

			protected override void WndProc(ref Message m)
			{
				if (m.Msg == IS_UEYE_MESSAGE)
				{
					HandleUeyeMessage(m.WParam.ToInt32(), m.LParam.ToInt32());
				}

				base.WndProc(ref m);
			}

			protected void HandleUeyeMessage(int wParam, int lParam)
			{
				// A new frame is available for the live preview
				if (wParam == IS_FRAME && !scanner.isDrawingLivePreview)
				{
					scanner.DrawLivePreview();
				}
			}
		}
	}
}
