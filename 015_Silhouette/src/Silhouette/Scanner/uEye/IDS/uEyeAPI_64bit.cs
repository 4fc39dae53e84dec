/*
 * Binds the camera driver's exported C functions for a 64-bit process and exposes them through the
 * uEyeAPI interface. Each private static extern declaration maps one native entry point using the
 * Cdecl convention. A matching explicit interface member forwards each call to it, casting command
 * enums and ints to UInt32 and filling in the byte size that the command-style native calls expect
 * after their parameter. The class holds no state: camera handles, image pointers and memory IDs
 * all come from the caller and pass straight through, so any ordering between calls is left to the
 * code using the interface. Every forwarder returns the driver's status code unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Silhouette.Scanner.uEye.IDS
{
    /// <summary>
    /// Explicit implementation makes the forwarders reachable only through a uEyeAPI reference,
    /// which lets them share names with the private externs; inside each expression body a simple
    /// name such as is_AOI can only bind to the extern, so no forwarder calls itself.
    /// </summary>
    internal class uEyeAPI_64bit : uEyeAPI
    {
        /// <summary>
        /// Every DllImport below uses this name, and the runtime loads the library lazily on the
        /// first call to one of these functions, so a missing or incompatible DLL shows up as an
        /// exception at that first call rather than when the class is created.
        /// </summary>
        private const string DRIVER_DLL_NAME = "ueye_api_64.dll";

        /// <summary>
        /// The command-style exports take a command code, a pointer to the parameter and the
        /// parameter's size in bytes; for this one the forwarder derives the size from IS_RECT's
        /// marshalled layout, so that struct must match the native rectangle field for field.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_AOI", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_AOI(Int32 hCam, UInt32 command, ref IS_RECT rect, UInt32 nSizeOfParam);

        /// <summary>
        /// The parameter is a single UInt32 passed by reference, so the driver can both read the
        /// caller's value and write a result back into it.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_EdgeEnhancement", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_EdgeEnhancement(Int32 hCam, UInt32 command, ref UInt32 pParam, UInt32 nSizeOfParam);

        /// <summary>
        /// This export is bound twice; the runtime picks the overload from the managed argument
        /// type, and this one serves commands whose parameter is one UInt32.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_PixelClock", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_PixelClock(Int32 hCam, UInt32 command, ref UInt32 param, UInt32 nSizeOfParam);

        /// <summary>
        /// This second binding of the same export takes an array, passed as a pointer to its first
        /// element, so one call can exchange several UInt32 values with the driver.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_PixelClock", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_PixelClock(Int32 hCam, UInt32 command, [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] UInt32[] pParam, UInt32 nSizeOfParam);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_Exposure", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_Exposure(Int32 hCam, UInt32 command, ref double param, UInt32 nSizeOfParam);

        /// <summary>
        /// phCam is passed by reference, so the value the caller places in it reaches the driver
        /// and whatever the driver writes back replaces it in the caller's variable.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_InitCamera", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_InitCamera(ref Int32 phCam, IntPtr hwnd);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_ExitCamera", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_ExitCamera(Int32 hCam);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_FreezeVideo", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_FreezeVideo(Int32 hCam, Int32 wait);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_CaptureVideo", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_CaptureVideo(Int32 hCam, Int32 Wait);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetDisplayMode", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetDisplayMode(Int32 hCam, Int32 mode);

        /// <summary>
        /// Both ppcImg and pid are by reference: the driver reports the new buffer's address and
        /// its ID through them, and later calls that take a memory pointer and an ID expect such a
        /// pair.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_AllocImageMem", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_AllocImageMem(int hCam, int width, int height, int bits, ref IntPtr ppcImg, ref int pid);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_FreeImageMem", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_FreeImageMem(int hCam, IntPtr pImgMem, int id);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetImageMem", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetImageMem(int hCam, IntPtr pcImg, int id);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetBinning", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetBinning(int hCam, int nMode);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetSubSampling", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetSubSampling(Int32 hCam, Int32 nMode);

        /// <summary>
        /// This overload hands the byte array to the driver as a pointer to its first element with
        /// no conversion, so any terminator the native side needs must already be in the bytes.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SaveImageMemEx", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 is_SaveImageMemEx(Int32 hCam, byte[] File, IntPtr pcMem, Int32 nID, Int32 FileFormat, Int32 Param);

        /// <summary>
        /// This overload lets the marshaller convert the string to a null-terminated ANSI buffer
        /// for the call, so characters outside the ANSI code page may not survive.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SaveImageMemEx", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 is_SaveImageMemEx(Int32 hCam, [MarshalAs(UnmanagedType.LPStr)] string File, IntPtr pcMem,Int32 nID, Int32 FileFormat, Int32 Param);

        /// <summary>
        /// As with the byte-array save overload, the filename bytes are passed unconverted and must
        /// carry their own terminator if the native side reads them as a C string.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SaveParameters", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 is_SaveParameters(Int32 hCam, byte[] filename);

        /// <summary>
        /// Both values are by reference so the driver can read inputs from them and write results
        /// back to the caller.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetAutoParameter", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 is_SetAutoParameter(Int32 hCam, Int32 param, ref double pval1, ref double pval2);

        /// <summary>
        /// The buffer and its size are passed separately and nothing here checks SizeOfParam
        /// against pParam.Length, so the caller must keep them consistent.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_DirectRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_DirectRenderer(Int32 hCam, UInt32 nMode, Byte[] pParam, UInt32 SizeOfParam);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetIOMask", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetIOMask(int hCam, int nMask);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetIO", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetIO(int phCam, int nIO);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetFlashStrobe", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetFlashStrobe(int hCam, int nMode, int nField);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_GetSensorInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_GetSensorInfo(int hCam, ref SENSORINFO pSensorInfo);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_EnableMessage", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_EnableMessage(Int32 hCam, Int32 which, IntPtr hWnd);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetHardwareGain", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetHardwareGain(Int32 hCam, Int32 nMaster, Int32 nRed, Int32 nGreen, Int32 nBlue);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetColorMode", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetColorMode(Int32 hCam, Int32 ColorMode);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetFrameRate", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetFrameRate(Int32 hCam, double FPS, ref double newFPS);

        /// <summary>
        /// The array is passed as a pointer to its first element; its layout and the length it
        /// needs are defined by the driver and are not checked here.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_GetCameraList", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 is_GetCameraList(byte[] pucl); 

        /// <summary>
        /// nLen travels separately from pbData and is not compared with pbData.Length, so the
        /// caller must not pass a length larger than the array.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_WriteI2C", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_WriteI2C(Int32 hCam, int nDeviceAddr, int nRegisterAddr, byte[] pbData, int nLen);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_ReadI2C", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_ReadI2C(Int32 hCam, int nDeviceAddr, int nRegisterAddr, byte[] pbData, int nLen);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_ClearSequence", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_ClearSequence(Int32 hCam);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetExternalTrigger", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetExternalTrigger(Int32 hCam, Int32 nTriggerMode);

        /// <summary>
        /// Unlike the allocation binding, the caller supplies the memory address here; only the ID
        /// comes back by reference.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetAllocatedImageMem", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetAllocatedImageMem(Int32 hCam, Int32 width, Int32 height, Int32 bpp, IntPtr pImgMem, ref Int32 id);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetBrightness", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetBrightness(Int32 hCam, Int32 bright);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetContrast", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetContrast(Int32 hCam, Int32 cont);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetGamma", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetGamma(Int32 hCam, Int32 mode);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetBlCompensation", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetBlCompensation(Int32 hCam, Int32 nEnable, Int32 offset, Int32 reserved);

        /// <summary>
        /// The array is passed by value, so the marshaller sends a pointer to the array data itself
        /// and copies any values the driver writes back into it.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetColorCorrection", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetColorCorrection(Int32 hCam, Int32 nEnable, [In, Out] double[] factors);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetSaturation", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetSaturation(Int32 hCam, Int32 chromU, Int32 chromV);

        /// <summary>
        /// ppcErr is returned as a raw native pointer, not a managed string, so a caller has to
        /// convert it, for example with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_GetError", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_GetError(Int32 hCam, ref Int32 pErr, out IntPtr ppcErr);

        /// <summary>
        /// Here the caller passes the struct size explicitly, whereas the AOI forwarder computes
        /// its own.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_GetCaptureErrorInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_GetCaptureErrorInfo(Int32 hCam, ref UEYE_CAPTURE_ERROR_INFO pCaptureErrorInfo, Int32 SizeCaptureErrorInfo);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_ResetCaptureErrorInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_ResetCaptureErrorInfo(Int32 hCam);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetHWGainFactor", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetHWGainFactor(Int32 hCam, int nMode, int nFactor);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetColorConverter", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetColorConverter(Int32 hCam, int ColorMode, int ConvertMode);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_GetColorConverter", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_GetColorConverter(Int32 hCam, int ColorMode, ref int pCurrentConvertMode, ref int pDefaultConvertMode, ref int pSupportedConvertModes);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_RenderBitmap", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_RenderBitmap(int hCam, int MemID, int hWnd, int mode);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_UnlockSeqBuf", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_UnlockSeqBuf(int hCam, int nNum, IntPtr pcMem);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_LockSeqBuf", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_LockSeqBuf(int hCam, int nNum, IntPtr pcMem);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_AddToSequence", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_AddToSequence(int hCam, IntPtr pMem, int nId);

        /// <summary>
        /// All three outputs are by reference, so one call returns a buffer number and two buffer
        /// addresses to the caller.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_GetActSeqBuf", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_GetActSeqBuf(int hCam, ref int pnNum, ref IntPtr ppcMem, ref IntPtr ppcMemLast);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_SetImageSize", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_SetImageSize(int hCam, int X, int Y);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_StopLiveVideo", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_StopLiveVideo(int hCam, int mode);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_CopyImageMem", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_CopyImageMem(int hCam, IntPtr pcSource, int nID, IntPtr pcDest);

        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_GetDLLVersion", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint is_GetDLLVersion();

        /// <summary>
        /// The parameter is an untyped pointer, so the caller owns the buffer and decides its
        /// layout and size for each command.
        /// </summary>
        [DllImport(DRIVER_DLL_NAME, EntryPoint = "is_HotPixel", CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_HotPixel(Int32 hCam, UInt32 nCommand, IntPtr pParam, UInt32 nSizeOfParam);

        /// <summary>
        /// The cast to UInt32 reinterprets the bits in the default unchecked context, so a command
        /// of -1 reaches the driver as 4294967295 instead of failing. Marshal.SizeOf gives the
        /// unmanaged size, which can differ from the managed size when the struct carries
        /// marshalling attributes.
        /// </summary>
        int uEyeAPI.is_AOI(Int32 hCam, Int32 command, ref IS_RECT rect) => is_AOI(hCam, (UInt32)command, ref rect, (UInt32)Marshal.SizeOf<IS_RECT>());

        /// <summary>
        /// The literal 4 is the byte size of the single UInt32 parameter, matching the ref UInt32
        /// binding.
        /// </summary>
        int uEyeAPI.is_EdgeEnhancement(Int32 hCam, EdgeEnhancementCommand command, ref UInt32 param) => is_EdgeEnhancement(hCam, (UInt32)command, ref param, 4);

        /// <summary>
        /// Resolves to the scalar binding because param is a ref UInt32, again passing 4 as the
        /// size.
        /// </summary>
        int uEyeAPI.is_PixelClock(Int32 hCam, PixelClockCommand command, ref UInt32 param) => is_PixelClock(hCam, (UInt32)command, ref param, 4);

        /// <summary>
        /// The size is derived from the array length at four bytes per element, so a three-element
        /// range gives 12. The ref is never used to replace the array, so only element values can
        /// come back, and a null range throws on range.Length before any native call.
        /// </summary>
        int uEyeAPI.is_PixelClock(Int32 hCam, PixelClockCommand command, ref UInt32[] range) => is_PixelClock(hCam, (UInt32)command, range, (UInt32)(range.Length * 4));

        /// <summary>
        /// The literal 8 is the byte size of the double parameter.
        /// </summary>
        int uEyeAPI.is_Exposure(Int32 hCam, ExposureCommand command, ref double param) => is_Exposure(hCam, (UInt32)command, ref param, 8);

        int uEyeAPI.is_InitCamera(ref Int32 phCam, IntPtr hwnd) => is_InitCamera(ref phCam, hwnd);

        int uEyeAPI.is_ExitCamera(Int32 hCam) => is_ExitCamera(hCam);

        int uEyeAPI.is_FreezeVideo(Int32 hCam, Int32 wait) => is_FreezeVideo(hCam, wait);

        int uEyeAPI.is_CaptureVideo(Int32 hCam, Int32 Wait) => is_CaptureVideo(hCam, Wait);

        int uEyeAPI.is_SetDisplayMode(Int32 hCam, Int32 mode) => is_SetDisplayMode(hCam, mode);

        int uEyeAPI.is_AllocImageMem(int hCam, int width, int height, int bits, ref IntPtr ppcImg, ref int pid) => is_AllocImageMem(hCam, width, height, bits, ref ppcImg, ref pid);

        int uEyeAPI.is_FreeImageMem(int hCam, IntPtr pImgMem, int id) => is_FreeImageMem(hCam, pImgMem, id);

        int uEyeAPI.is_SetImageMem(int hCam, IntPtr pcImg, int id) => is_SetImageMem(hCam, pcImg, id);

        int uEyeAPI.is_SetBinning(int hCam, int nMode) => is_SetBinning(hCam, nMode);

        int uEyeAPI.is_SetSubSampling(Int32 hCam, Int32 nMode) => is_SetSubSampling(hCam, nMode);

        /// <summary>
        /// Which native binding runs is decided by the caller's argument type, byte[] here and
        /// string in the next member.
        /// </summary>
        int uEyeAPI.is_SaveImageMemEx(Int32 hCam, byte[] File, IntPtr pcMem, Int32 nID, Int32 FileFormat, Int32 Param) => is_SaveImageMemEx(hCam, File, pcMem, nID, FileFormat, Param);

        int uEyeAPI.is_SaveImageMemEx(Int32 hCam, string File, IntPtr pcMem, Int32 nID, Int32 FileFormat, Int32 Param) => is_SaveImageMemEx(hCam, File, pcMem, nID, FileFormat, Param);

        int uEyeAPI.is_SaveParameters(Int32 hCam, byte[] filename) => is_SaveParameters(hCam, filename);

        int uEyeAPI.is_SetAutoParameter(Int32 hCam, Int32 param, ref double pval1, ref double pval2) => is_SetAutoParameter(hCam, param, ref pval1, ref pval2);

        int uEyeAPI.is_DirectRenderer(int hCam, UInt32 nMode, Byte[] pParam, UInt32 SizeOfParam) => is_DirectRenderer(hCam, nMode, pParam, SizeOfParam);

        int uEyeAPI.is_SetIOMask(int hCam, int nMask) => is_SetIOMask(hCam, nMask);

        int uEyeAPI.is_SetIO(int phCam, int nIO) => is_SetIO(phCam, nIO);

        int uEyeAPI.is_SetFlashStrobe(int hCam, int nMode, int nField) => is_SetFlashStrobe(hCam, nMode, nField);

        int uEyeAPI.is_GetSensorInfo(int hCam, ref SENSORINFO pSensorInfo) => is_GetSensorInfo(hCam, ref pSensorInfo);

        int uEyeAPI.is_EnableMessage(Int32 hCam, Int32 which, IntPtr hWnd) => is_EnableMessage(hCam, which, hWnd);

        int uEyeAPI.is_SetHardwareGain(Int32 hCam, Int32 nMaster, Int32 nRed, Int32 nGreen, Int32 nBlue) => is_SetHardwareGain(hCam, nMaster, nRed, nGreen, nBlue);

        int uEyeAPI.is_SetColorMode(Int32 hCam, Int32 ColorMode) => is_SetColorMode(hCam, ColorMode);

        /// <summary>
        /// newFPS is by reference, so the driver can report the rate it actually applied, which
        /// need not equal the requested FPS.
        /// </summary>
        int uEyeAPI.is_SetFrameRate(Int32 hCam, double FPS, ref double newFPS) => is_SetFrameRate(hCam, FPS, ref newFPS);

        /// <summary>
        /// The buffer passes through unchanged; sizing it for the driver is the caller's
        /// responsibility.
        /// </summary>
        int uEyeAPI.is_GetCameraList(byte[] pucl) => is_GetCameraList(pucl);

        int uEyeAPI.is_WriteI2C(Int32 hCam, int nDeviceAddr, int nRegisterAddr, byte[] pbData, int nLen) => is_WriteI2C(hCam, nDeviceAddr, nRegisterAddr, pbData, nLen);

        int uEyeAPI.is_ReadI2C(Int32 hCam, int nDeviceAddr, int nRegisterAddr, byte[] pbData, int nLen) => is_ReadI2C(hCam, nDeviceAddr, nRegisterAddr, pbData, nLen);

        int uEyeAPI.is_ClearSequence(Int32 hCam) => is_ClearSequence(hCam);

        int uEyeAPI.is_SetExternalTrigger(Int32 hCam, Int32 nTriggerMode) => is_SetExternalTrigger(hCam, nTriggerMode);

        /// <summary>
        /// The caller keeps ownership of pImgMem; only id is written back through the reference.
        /// </summary>
        int uEyeAPI.is_SetAllocatedImageMem(Int32 hCam, Int32 width, Int32 height, Int32 bpp, IntPtr pImgMem, ref Int32 id) => is_SetAllocatedImageMem(hCam, width, height, bpp, pImgMem, ref id);

        int uEyeAPI.is_SetBrightness(Int32 hCam, Int32 bright) => is_SetBrightness(hCam, bright);

        int uEyeAPI.is_SetContrast(Int32 hCam, Int32 contrast) => is_SetContrast(hCam, contrast);

        int uEyeAPI.is_SetGamma(Int32 hCam, Int32 mode) => is_SetGamma(hCam, mode);

        int uEyeAPI.is_SetBlCompensation(Int32 hCam, Int32 nEnable, Int32 offset, Int32 reserved) => is_SetBlCompensation(hCam, nEnable, offset, reserved);

        /// <summary>
        /// The ref modifier only lets the caller's array reference through and is never used to
        /// replace it, so any values come back in the elements of the array the caller passed.
        /// </summary>
        int uEyeAPI.is_SetColorCorrection(Int32 hCam, Int32 nEnable, ref double[] factors) => is_SetColorCorrection(hCam, nEnable, factors);

        int uEyeAPI.is_SetSaturation(Int32 hCam, Int32 chromU, Int32 chromV) => is_SetSaturation(hCam, chromU, chromV);

        int uEyeAPI.is_SetHWGainFactor(Int32 hCam, int nMode, int nFactor) => is_SetHWGainFactor(hCam, nMode, nFactor);

        int uEyeAPI.is_SetColorConverter(Int32 hCam, int ColorMode, int ConvertMode) => is_SetColorConverter(hCam, ColorMode, ConvertMode);

        int uEyeAPI.is_GetColorConverter(Int32 hCam, int ColorMode, ref int pCurrentConvertMode, ref int pDefaultConvertMode, ref int pSupportedConvertModes) => is_GetColorConverter(hCam, ColorMode, ref pCurrentConvertMode, ref pDefaultConvertMode, ref pSupportedConvertModes);

        int uEyeAPI.is_RenderBitmap(int hCam, int MemID, int hWnd, int mode) => is_RenderBitmap(hCam, MemID, hWnd, mode);

        int uEyeAPI.is_UnlockSeqBuf(int hCam, int nNum, IntPtr pcMem) => is_UnlockSeqBuf(hCam, nNum, pcMem);

        int uEyeAPI.is_LockSeqBuf(int hCam, int nNum, IntPtr pcMem) => is_LockSeqBuf(hCam, nNum, pcMem);

        int uEyeAPI.is_AddToSequence(int hCam, IntPtr pMem, int nId) => is_AddToSequence(hCam, pMem, nId);

        int uEyeAPI.is_GetActSeqBuf(int hCam, ref int pnNum, ref IntPtr ppcMem, ref IntPtr ppcMemLast) => is_GetActSeqBuf(hCam, ref pnNum, ref ppcMem, ref ppcMemLast);

        int uEyeAPI.is_SetImageSize(int hCam, int X, int Y) => is_SetImageSize(hCam, X, Y);

        int uEyeAPI.is_StopLiveVideo(int hCam, int mode) => is_StopLiveVideo(hCam, mode);

        int uEyeAPI.is_CopyImageMem(int hCam, IntPtr pcSource, int nID, IntPtr pcDest) => is_CopyImageMem(hCam, pcSource, nID, pcDest);

        /// <summary>
        /// The out pointer is copied to the caller as is; turning it into text is left to the
        /// caller.
        /// </summary>
        int uEyeAPI.is_GetError(int hCam, ref Int32 pErr, out IntPtr ppcErr) => is_GetError(hCam, ref pErr, out ppcErr);
 
        /// <summary>
        /// The caller's size argument is forwarded unchanged, so it must describe
        /// UEYE_CAPTURE_ERROR_INFO as marshalled.
        /// </summary>
        int uEyeAPI.is_GetCaptureErrorInfo(int hCam, ref UEYE_CAPTURE_ERROR_INFO pCaptureErrorInfo, int SizeCaptureErrorInfo) => is_GetCaptureErrorInfo(hCam, ref pCaptureErrorInfo, SizeCaptureErrorInfo);
 
        int uEyeAPI.is_ResetCaptureErrorInfo(int hCam) => is_ResetCaptureErrorInfo(hCam);

        uint uEyeAPI.is_GetDLLVersion() => is_GetDLLVersion();

        /// <summary>
        /// Pointer and size are forwarded untouched, so any mismatch between them reaches the
        /// driver unchecked.
        /// </summary>
        int uEyeAPI.is_HotPixel(int hCam, uint nCommand, IntPtr pParam, uint nSizeOfParam) => is_HotPixel(hCam, nCommand, pParam, nSizeOfParam);
    }
}
