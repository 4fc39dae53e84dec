using System;
using System.Runtime.InteropServices;
using Silhouette.Scanner.uEye.IDS;

namespace Galtetec.Scanner
{
    /// <summary>
    /// One camera of the uEye driver. It binds to the 32-bit or the 64-bit driver library as the
    /// process requires, keeps the camera handle from InitCamera and passes it to every call. Each
    /// call returns the driver's status, or for a query the value the driver returns.
    /// </summary>
    public sealed class uEye
    {
        public const int IGNORE_PARAMETER = -1;
        public const int IS_FRAME = 0;
        /// <summary>
        /// Several query constants share 0x8000; the call each is passed to tells them apart.
        /// </summary>
        public const int IS_GET_COLOR_MODE = 0x8000;
        public const int IS_GET_BINNING = 0x8000;
        public const int IS_GET_SUBSAMPLING = 0x8000;
        public const int IS_GET_EDGE_ENHANCEMENT = 0x8000;
        public const int IS_GET_GAMMA = 0x8000;
        public const int IS_SET_CM_RGB24 = 1;
        public const int DISPLAY_MODE_DIB = 1;
        public const int BINNING_DISABLE = 0;
        public const int SUBSAMPLING_DISABLE = 0x00;
        public const int SUBSAMPLING_2X_VERTICAL = 0x01;
        public const int SUBSAMPLING_2X_HORIZONTAL = 0x02;
        public const int SUBSAMPLING_4X_VERTICAL = 0x04;
        public const int SUBSAMPLING_4X_HORIZONTAL = 0x08;
        public const int SUBSAMPLING_5X_VERTICAL = 0x40;
        public const int SUBSAMPLING_5X_HORIZONTAL = 0x80;
        /// <summary>
        /// uint because EnableHotPixel takes its command as uint.
        /// </summary>
        public const uint HOTPIXEL_DISABLE_CORRECTION = 0x0000;
        public const uint HOTPIXEL_ENABLE_CAMERA_AUTO = 0x0001;

        /// <summary>
        /// SUCCESS and IS_SUCCESS are both 0. Other driver codes cast to Error show as bare
        /// numbers, and for queries the cast value is the queried value, not a status.
        /// </summary>
        public enum Error
        {
            NO_SUCCESS = -1,
            SUCCESS = 0,
            IS_SUCCESS = 0,
            INVALID_CAMERA_HANDLE = 1,
            IO_REQUEST_FAILED = 2,
            CANT_OPEN_DEVICE = 3
        }

        public enum GetGains
        {
            IS_GET_MASTER_GAIN = 0x8000,
            IS_GET_RED_GAIN = 0x8001,
            IS_GET_GREEN_GAIN = 0x8002,
            IS_GET_BLUE_GAIN = 0x8003
        }

        public enum SetHardwareGainFactor
        {
            SET_HW_GAIN_FACTOR_GET_MASTER_GAIN = 0x8000,
            SET_HW_GAIN_FACTOR_SET_MASTER_GAIN = 0x8004,
            SET_HW_GAIN_FACTOR_INQUIRE_GAIN = 0x800C,
            SET_HW_GAIN_FACTOR_INQUIRE_RGB_RED = 0x800D,
            SET_HW_GAIN_FACTOR_INQUIRE_RGB_GREEN = 0x800E,
            SET_HW_GAIN_FACTOR_INQUIRE_RGB_BLUE = 0x800F
        }

        public enum AutoParamCmd
        {
            IS_SET_ENABLE_AUTO_GAIN = 0x8800,
            IS_SET_ENABLE_AUTO_SHUTTER = 0x8802,
            IS_SET_AUTO_WHITEBALANCE = 0x8804,
            IS_SET_AUTO_WB_OFFSET = 0x8809,
            IS_SET_AUTO_WB_SPEED = 0x880B,
            IS_SET_ENABLE_AUTO_SENSOR_GAIN_SHUTTER = 0x8816
        }

        public enum CCMode
        {
            IS_CCOR_SET_IR_AUTOMATIC = 0x0080
        }

        public enum DemosaicFilter
        {
            IS_CONV_MODE_SOFTWARE_3X3 = 0x0002
        }

        public enum ExtTrigger
        {
            IS_SET_TRIGGER_SOFTWARE = 0x1008,
            IS_GET_EXTERNALTRIGGER = 0x8000
        }

        public enum FlashCmd
        {
            FLASH_MODE_OFF = 0,
            FLASH_MODE_CONSTANT_HI = 3,
            IS_FLASH_IO_PORT_1 = 0x0010,
            FLASH_MODE_GET_MODE = 0x8000
        }

        public enum IOCmd
        {
            GET_IO = 0x8000
        }

        /// <summary>
        /// The serial number and model are 16-byte ANSI fields held inline in the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct UEYE_CAMERA_INFO
        {
            public uint dwCameraID;
            public int dwDeviceID;
            public uint dwSensorID;
            public uint dwInUse;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string SerNo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Model;
            public uint dwStatus;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
            public uint[] dwReserved;
        }

        /// <summary>
        /// The driver writes dwCount and at most as many entries as uci has room for.
        /// </summary>
        public struct UEYE_CAMERA_LIST
        {
            public uint dwCount;
            /// <summary>
            /// GetCameraList never marshals this struct; it builds the driver's buffer by hand from
            /// the length of uci.
            /// </summary>
            public UEYE_CAMERA_INFO[] uci;
        }

        private readonly uEyeAPI api;
        /// <summary>
        /// 0 means no camera is open; IsOpen and Handle rely on it.
        /// </summary>
        private int hCam;

        public uEye()
        {
            // A process can only load a native library of its own bitness, so the binding is
            // picked at run time.
            api = Environment.Is64BitProcess ? (uEyeAPI)new uEyeAPI_64bit() : new uEyeAPI_32bit();
        }

        public int Handle => hCam;

        /// <summary>
        /// Reflects only hCam, not whether the device is still attached.
        /// </summary>
        public bool IsOpen() => hCam != 0;

        public Version Version
        {
            get
            {
                var version = api.is_GetDLLVersion();
                // Top 8 bits are the major, the next 8 the minor, the low 16 the build: 0x0402000A
                // gives 4.2.10.
                return new Version((int)(version >> 24), (int)((version >> 16) & 0xff), (int)(version & 0xffff));
            }
        }

        public Error InitCamera(int cameraId, IntPtr hwnd)
        {
            // The driver takes the camera id in and writes the new handle back into the same
            // variable.
            var handle = cameraId;
            var ret = api.is_InitCamera(ref handle, hwnd);
            // hCam changes only on success, so a failed init keeps the previous value.
            if (ret == 0)
            {
                hCam = handle;
            }
            return (Error)ret;
        }

        public Error ExitCamera()
        {
            var ret = api.is_ExitCamera(hCam);
            // Cleared even when the driver reports a failure, so IsOpen is false afterwards.
            hCam = 0;
            return (Error)ret;
        }

        public Error GetCameraList(ref UEYE_CAMERA_LIST list)
        {
            // Native size: four uints (16) + two 16-byte strings (32) + dwStatus (4) + 15 reserved
            // uints (60) = 112 bytes.
            var entrySize = Marshal.SizeOf(typeof(UEYE_CAMERA_INFO));
            var room = list.uci?.Length ?? 0;
            // Layout: a uint count, then room entries; at least one entry is always allocated.
            // Room 3 gives 4 + 3 × 112 = 340 bytes; room 0 gives 116.
            var buffer = new byte[sizeof(uint) + Math.Max(room, 1) * entrySize];
            // The leading count tells the driver how many entries fit; BitConverter writes it in
            // machine byte order.
            BitConverter.GetBytes((uint)room).CopyTo(buffer, 0);

            var ret = api.is_GetCameraList(buffer);

            // The driver replaces the count with the number of cameras, which may exceed room.
            list.dwCount = BitConverter.ToUInt32(buffer, 0);
            // Pinned so the address stays fixed while entries are read; freed in finally even if a
            // read throws.
            var pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                // Copies at most room and at most dwCount entries; later entries of uci are left
                // as they were.
                for (var i = 0; i < room && i < list.dwCount; i++)
                {
                    // Entry i starts after the 4-byte count: entry 2 is at 4 + 2 × 112 = 228.
                    var entry = pinned.AddrOfPinnedObject() + sizeof(uint) + i * entrySize;
                    list.uci[i] = (UEYE_CAMERA_INFO)Marshal.PtrToStructure(entry, typeof(UEYE_CAMERA_INFO));
                }
            }
            finally
            {
                pinned.Free();
            }
            // dwCount and uci are updated whatever the driver returned.
            return (Error)ret;
        }

        /// <summary>
        /// Each wrapper passes hCam, which is 0 until InitCamera succeeds and again after
        /// ExitCamera.
        /// </summary>
        public Error GetSensorInfo(ref SENSORINFO sensorInfo) => (Error)api.is_GetSensorInfo(hCam, ref sensorInfo);

        public Error GetError(ref int error, out IntPtr errorMessage) => (Error)api.is_GetError(hCam, ref error, out errorMessage);

        public Error GetCaptureErrorInfo(out UEYE_CAPTURE_ERROR_INFO errorInfo)
        {
            errorInfo = new UEYE_CAPTURE_ERROR_INFO();
            // The size tells the driver how many bytes of the struct it may fill.
            return (Error)api.is_GetCaptureErrorInfo(hCam, ref errorInfo, Marshal.SizeOf(typeof(UEYE_CAPTURE_ERROR_INFO)));
        }

        public Error SetAOI(IS_RECT rect) => (Error)api.is_AOI(hCam, IS_AOI_IMAGE_SET_AOI, ref rect);

        public Error GetAOI(ref IS_RECT rect) => (Error)api.is_AOI(hCam, IS_AOI_IMAGE_GET_AOI, ref rect);

        public Error SetPixelClock(uint clock) => (Error)api.is_PixelClock(hCam, PixelClockCommand.Set, ref clock);

        public Error GetPixelClock(ref uint clock) => (Error)api.is_PixelClock(hCam, PixelClockCommand.Get, ref clock);

        public Error GetPixelClockRange(ref uint min, ref uint max, ref uint interval)
        {
            // The driver fills the array in the order minimum, maximum, interval.
            var range = new uint[3];
            var ret = api.is_PixelClock(hCam, PixelClockCommand.GetRange, ref range);
            min = range[0];
            max = range[1];
            interval = range[2];
            return (Error)ret;
        }

        public Error SetExposure(double exposure) => (Error)api.is_Exposure(hCam, ExposureCommand.SetExposure, ref exposure);

        public Error GetExposure(ref double exposure) => (Error)api.is_Exposure(hCam, ExposureCommand.GetExposure, ref exposure);

        public Error SetEdgeEnhancement(uint enhancement) => (Error)api.is_EdgeEnhancement(hCam, EdgeEnhancementCommand.Set, ref enhancement);

        public Error GetEdgeEnhancment(ref uint enhancement) => (Error)api.is_EdgeEnhancement(hCam, EdgeEnhancementCommand.Get, ref enhancement);

        /// <summary>
        /// Takes the HOTPIXEL_ commands above; no parameter buffer is passed with them.
        /// </summary>
        public Error EnableHotPixel(uint command) => (Error)api.is_HotPixel(hCam, command, IntPtr.Zero, 0);

        public Error FreezeVideo(int wait) => (Error)api.is_FreezeVideo(hCam, wait);

        public Error CaptureVideo(int wait) => (Error)api.is_CaptureVideo(hCam, wait);

        public Error StopLiveVideo(int wait) => (Error)api.is_StopLiveVideo(hCam, wait);

        public Error SetDisplayMode(int mode) => (Error)api.is_SetDisplayMode(hCam, mode);

        /// <summary>
        /// The driver returns both the memory pointer and its id; FreeImageMem takes the same pair.
        /// </summary>
        public Error AllocImageMem(int width, int height, int bits, ref IntPtr memory, ref int id) => (Error)api.is_AllocImageMem(hCam, width, height, bits, ref memory, ref id);

        /// <summary>
        /// Unlike AllocImageMem, the memory here comes from the caller.
        /// </summary>
        public Error SetAllocatedImageMem(int width, int height, int bits, IntPtr memory, ref int id) => (Error)api.is_SetAllocatedImageMem(hCam, width, height, bits, memory, ref id);

        public Error FreeImageMem(IntPtr memory, int id) => (Error)api.is_FreeImageMem(hCam, memory, id);

        public Error SetImageMem(IntPtr memory, int id) => (Error)api.is_SetImageMem(hCam, memory, id);

        public Error CopyImageMem(IntPtr source, int id, IntPtr destination) => (Error)api.is_CopyImageMem(hCam, source, id, destination);

        public Error AddToSequence(IntPtr memory, int id) => (Error)api.is_AddToSequence(hCam, memory, id);

        public Error ClearSequence() => (Error)api.is_ClearSequence(hCam);

        public Error GetActSeqBuf(ref int number, ref IntPtr memory, ref IntPtr lastMemory) => (Error)api.is_GetActSeqBuf(hCam, ref number, ref memory, ref lastMemory);

        public Error LockSeqBuf(int number, IntPtr memory) => (Error)api.is_LockSeqBuf(hCam, number, memory);

        public Error UnlockSeqBuf(int number, IntPtr memory) => (Error)api.is_UnlockSeqBuf(hCam, number, memory);

        public Error EnableMessage(int which, IntPtr hWnd) => (Error)api.is_EnableMessage(hCam, which, hWnd);

        public Error SetBinning(int mode) => (Error)api.is_SetBinning(hCam, mode);

        public Error SetSubSampling(int mode) => (Error)api.is_SetSubSampling(hCam, mode);

        public Error SetColorMode(int mode) => (Error)api.is_SetColorMode(hCam, mode);

        public Error SetColorConverter(int colorMode, int convertMode) => (Error)api.is_SetColorConverter(hCam, colorMode, convertMode);

        public Error GetColorConverter(int colorMode, ref int current, ref int defaultMode, ref int supported) => (Error)api.is_GetColorConverter(hCam, colorMode, ref current, ref defaultMode, ref supported);

        public Error SetColorCorrection(int enable, ref double[] factors) => (Error)api.is_SetColorCorrection(hCam, enable, ref factors);

        public Error SetFrameRate(double fps, ref double newFps) => (Error)api.is_SetFrameRate(hCam, fps, ref newFps);

        public Error SetAutoParameter(int parameter, ref double value1, ref double value2) => (Error)api.is_SetAutoParameter(hCam, parameter, ref value1, ref value2);

        public Error SetHardwareGain(int master, int red, int green, int blue) => (Error)api.is_SetHardwareGain(hCam, master, red, green, blue);

        public Error SetHWGainFactor(int mode, int factor) => (Error)api.is_SetHWGainFactor(hCam, mode, factor);

        public Error SetBrightness(int brightness) => (Error)api.is_SetBrightness(hCam, brightness);

        public Error SetContrast(int contrast) => (Error)api.is_SetContrast(hCam, contrast);

        public Error SetGamma(int gamma) => (Error)api.is_SetGamma(hCam, gamma);

        public Error SetSaturation(int chromU, int chromV) => (Error)api.is_SetSaturation(hCam, chromU, chromV);

        public Error SetExternalTrigger(int mode) => (Error)api.is_SetExternalTrigger(hCam, mode);

        public Error SetFlashStrobe(int mode, int field) => (Error)api.is_SetFlashStrobe(hCam, mode, field);

        public Error SetIO(int io) => (Error)api.is_SetIO(hCam, io);

        public Error SetIOMask(int mask) => (Error)api.is_SetIOMask(hCam, mask);

        public Error ReadI2C(int deviceAddress, int registerAddress, byte[] data, int length) => (Error)api.is_ReadI2C(hCam, deviceAddress, registerAddress, data, length);

        public Error WriteI2C(int deviceAddress, int registerAddress, byte[] data, int length) => (Error)api.is_WriteI2C(hCam, deviceAddress, registerAddress, data, length);

        /// <summary>
        /// Commands for the one is_AOI call that both SetAOI and GetAOI use.
        /// </summary>
        private const int IS_AOI_IMAGE_SET_AOI = 0x0001;
        private const int IS_AOI_IMAGE_GET_AOI = 0x0002;
    }
}
