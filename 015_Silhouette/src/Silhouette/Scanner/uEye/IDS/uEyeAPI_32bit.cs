/*
 * Implements the uEyeAPI interface over the cdecl exports of the driver DLL by P/Invoke. Each
 * private extern declares an export, and a matching explicit interface member forwards to it.
 * Several forwarding members convert enum or int commands to the uint the exports take. They also
 * work out a parameter size from the argument's type or length. Every native return value goes
 * back to the caller unchanged. Because the members are explicit, code reaches them only through a
 * uEyeAPI reference; the class keeps no state of its own.
 */
using System;
using System.Runtime.InteropServices;

namespace Silhouette.Scanner.uEye.IDS;

#pragma warning disable CA1054 // Uri parameters should not be strings

internal class uEyeAPI_32bit : uEyeAPI
{
    // DLL file containing all exported methods with non-standard driver calling convention (__cdecl)
    private const string DRIVER_DLL_NAME = "ueye_api.dll";

    #region Driver-dependent dll methods

    /// <summary>
    /// The rectangle goes by ref, so the export receives a pointer to it, and anything it writes
    /// shows up in the caller's variable. The last argument states the structure's size.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_AOI(int hCam, uint command, ref IS_RECT rect, uint nSizeOfParam);

    /// <summary>
    /// A single uint by ref plus its byte size, the same scalar shape as the first pixel clock
    /// overload below.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_EdgeEnhancement(int hCam, uint command, ref uint pParam, uint nSizeOfParam);

    /// <summary>
    /// Scalar overload of the pixel clock export: one uint by ref with its size.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_PixelClock(int hCam, uint command, ref uint param, uint nSizeOfParam);

    /// <summary>
    /// Array overload of the same export, picked when a uint array is passed. The elements reach
    /// the export as a pointer, and the byte size comes from the wrapper.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_PixelClock(int hCam, uint command, [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] uint[] pParam, uint nSizeOfParam);

    /// <summary>
    /// The double goes by ref, so the export can both read the value and overwrite it in one call.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_Exposure(int hCam, uint command, ref double param, uint nSizeOfParam);

    /// <summary>
    /// The handle is passed by ref, so a value the export writes lands in the caller's variable.
    /// The window handle is pointer-sized.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_InitCamera(ref int phCam, IntPtr hwnd);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_ExitCamera(int hCam);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_FreezeVideo(int hCam, int wait);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_CaptureVideo(int hCam, int Wait);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetDisplayMode(int hCam, int mode);

    /// <summary>
    /// The image pointer and the id both come back through ref parameters. The free, set, save,
    /// copy and sequence calls below take the same pointer-and-id pair.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_AllocImageMem(int hCam, int width, int height, int bits, ref IntPtr ppcImg, ref int pid);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_FreeImageMem(int hCam, IntPtr pImgMem, int id);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetImageMem(int hCam, IntPtr pcImg, int id);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetBinning(int hCam, int nMode);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetSubSampling(int hCam, int nMode);

    /// <summary>
    /// This overload passes the file name bytes exactly as given. The marshaller adds no encoding
    /// or terminator.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SaveImageMemEx(int hCam, byte[] File, IntPtr pcMem, int nID, int FileFormat, int Param);

    /// <summary>
    /// This overload marshals the string as a null-terminated ANSI string, as the LPStr attribute
    /// requests.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SaveImageMemEx(int hCam, [MarshalAs(UnmanagedType.LPStr)] string File, IntPtr pcMem, int nID, int FileFormat, int Param);

    /// <summary>
    /// As with the byte overload above, the file name reaches the export exactly as the caller
    /// encoded it.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SaveParameters(int hCam, byte[] filename);

    /// <summary>
    /// Both doubles go by ref, so the export can read each and write either back.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetAutoParameter(int hCam, int param, ref double pval1, ref double pval2);

    /// <summary>
    /// The size is passed through from the caller rather than taken from pParam.Length, so the
    /// caller keeps the two consistent.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_DirectRenderer(int hCam, uint nMode, byte[] pParam, uint SizeOfParam);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetIOMask(int hCam, int nMask);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetIO(int phCam, int nIO);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetFlashStrobe(int hCam, int nMode, int nField);

    /// <summary>
    /// The structure goes by ref, so anything the export writes into it reaches the caller's copy.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_GetSensorInfo(int hCam, ref SENSORINFO pSensorInfo);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_EnableMessage(int hCam, int which, IntPtr hWnd);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetHardwareGain(int hCam, int nMaster, int nRed, int nGreen, int nBlue);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetColorMode(int hCam, int ColorMode);

    /// <summary>
    /// The rate goes by value, and the second, by-ref double lets the export report a value back.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetFrameRate(int hCam, double FPS, ref double newFPS);

    /// <summary>
    /// Only the buffer is passed, with no length, so how much the export may write is settled
    /// outside this signature.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_GetCameraList(byte[] pucl);

    /// <summary>
    /// Buffer and length are separate arguments. Nothing here checks nLen against pbData.Length,
    /// for writing or for the read export below.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_WriteI2C(int hCam, int nDeviceAddr, int nRegisterAddr, byte[] pbData, int nLen);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_ReadI2C(int hCam, int nDeviceAddr, int nRegisterAddr, byte[] pbData, int nLen);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_ClearSequence(int hCam);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetExternalTrigger(int hCam, int nTriggerMode);

    /// <summary>
    /// Unlike is_AllocImageMem, the memory pointer comes from the caller, and only the id travels
    /// by ref.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetAllocatedImageMem(int hCam, int width, int height, int bpp, IntPtr pImgMem, ref int id);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetBrightness(int hCam, int bright);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetContrast(int hCam, int cont);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetGamma(int hCam, int mode);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetBlCompensation(int hCam, int nEnable, int offset, int reserved);

    /// <summary>
    /// The factors array is passed by value, so the marshaller hands the driver a pointer to the
    /// elements themselves.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetColorCorrection(int hCam, int nEnable, double[] factors);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetSaturation(int hCam, int chromU, int chromV);

    /// <summary>
    /// The message pointer comes back through out as a raw IntPtr; this class does no text
    /// conversion.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_GetError(int hCam, ref int pErr, out IntPtr ppcErr);

    /// <summary>
    /// Here the caller supplies the structure size, unlike is_AOI, whose wrapper computes it.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_GetCaptureErrorInfo(int hCam, ref UEYE_CAPTURE_ERROR_INFO pCaptureErrorInfo, int SizeCaptureErrorInfo);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_ResetCaptureErrorInfo(int hCam);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetHWGainFactor(int hCam, int nMode, int nFactor);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetColorConverter(int hCam, int ColorMode, int ConvertMode);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_GetColorConverter(int hCam, int ColorMode, ref int pCurrentConvertMode, ref int pDefaultConvertMode, ref int pSupportedConvertModes);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_RenderBitmap(int hCam, int MemID, int hWnd, int mode);

    /// <summary>
    /// Unlock and lock take the same buffer number and memory pointer pair.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_UnlockSeqBuf(int hCam, int nNum, IntPtr pcMem);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_LockSeqBuf(int hCam, int nNum, IntPtr pcMem);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_AddToSequence(int hCam, IntPtr pMem, int nId);

    /// <summary>
    /// Three by-ref arguments let one call hand back a number and two pointers.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_GetActSeqBuf(int hCam, ref int pnNum, ref IntPtr ppcMem, ref IntPtr ppcMemLast);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_SetImageSize(int hCam, int X, int Y);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_StopLiveVideo(int hCam, int mode);

    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_CopyImageMem(int hCam, IntPtr pcSource, int nID, IntPtr pcDest);

    /// <summary>
    /// This is the only export here that takes no camera handle, and it returns a uint rather than
    /// an int.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern uint is_GetDLLVersion();

    /// <summary>
    /// A raw pointer and a size: the caller provides the memory behind pParam and states how large
    /// it is.
    /// </summary>
    [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int is_HotPixel(int hCam, uint nCommand, IntPtr pParam, uint nSizeOfParam);

    #endregion

    #region Calling functions

    /// <summary>
    /// The interface takes the command as int. In the default unchecked context the cast to uint
    /// keeps the bit pattern. Marshal.SizeOf gives IS_RECT's unmanaged size, which is the layout
    /// the export sees.
    /// </summary>
    int uEyeAPI.is_AOI(int hCam, int command, ref IS_RECT rect)
    {
        return is_AOI(hCam, (uint)command, ref rect, (uint)Marshal.SizeOf(typeof(IS_RECT)));
    }

    /// <summary>
    /// sizeof(uint) is 4, the size of the one value passed.
    /// </summary>
    int uEyeAPI.is_EdgeEnhancement(int hCam, EdgeEnhancementCommand command, ref uint param) => is_EdgeEnhancement(hCam, (uint)command, ref param, sizeof(uint));

    int uEyeAPI.is_PixelClock(int hCam, PixelClockCommand command, ref uint param) => is_PixelClock(hCam, (uint)command, ref param, sizeof(uint));

    /// <summary>
    /// The ref on range is not forwarded; the array itself is passed, so values the export writes
    /// land in its elements. The size is Length * 4 bytes, 12 for three elements. A null array
    /// fails at range.Length before any native call.
    /// </summary>
    int uEyeAPI.is_PixelClock(int hCam, PixelClockCommand command, ref uint[] range) => is_PixelClock(hCam, (uint)command, range, (uint)(range.Length * 4));

    /// <summary>
    /// sizeof(double) gives 8 bytes for the single value.
    /// </summary>
    int uEyeAPI.is_Exposure(int hCam, ExposureCommand command, ref double param) => is_Exposure(hCam, (uint)command, ref param, sizeof(double));

    /// <summary>
    /// From here on, the wrappers pass their arguments through and add no size argument. Only
    /// is_SetColorCorrection differs, dropping the ref on its array.
    /// </summary>
    int uEyeAPI.is_InitCamera(ref int phCam, IntPtr hwnd) => is_InitCamera(ref phCam, hwnd);

    int uEyeAPI.is_ExitCamera(int hCam) => is_ExitCamera(hCam);

    int uEyeAPI.is_FreezeVideo(int hCam, int wait) => is_FreezeVideo(hCam, wait);

    int uEyeAPI.is_CaptureVideo(int hCam, int Wait) => is_CaptureVideo(hCam, Wait);

    int uEyeAPI.is_SetDisplayMode(int hCam, int mode) => is_SetDisplayMode(hCam, mode);

    int uEyeAPI.is_AllocImageMem(int hCam, int width, int height, int bits, ref IntPtr ppcImg, ref int pid) =>
        is_AllocImageMem(hCam, width, height, bits, ref ppcImg, ref pid);

    int uEyeAPI.is_FreeImageMem(int hCam, IntPtr pImgMem, int id) => is_FreeImageMem(hCam, pImgMem, id);

    int uEyeAPI.is_SetImageMem(int hCam, IntPtr pcImg, int id) => is_SetImageMem(hCam, pcImg, id);

    int uEyeAPI.is_SetBinning(int hCam, int nMode) => is_SetBinning(hCam, nMode);

    int uEyeAPI.is_SetSubSampling(int hCam, int nMode) => is_SetSubSampling(hCam, nMode);

    /// <summary>
    /// The File argument's static type picks the byte[] or the string extern by overload
    /// resolution.
    /// </summary>
    int uEyeAPI.is_SaveImageMemEx(int hCam, byte[] File, IntPtr pcMem, int nID, int FileFormat, int Param) =>
        is_SaveImageMemEx(hCam, File, pcMem, nID, FileFormat, Param);

    int uEyeAPI.is_SaveImageMemEx(int hCam, string File, IntPtr pcMem, int nID, int FileFormat, int Param) =>
        is_SaveImageMemEx(hCam, File, pcMem, nID, FileFormat, Param);

    int uEyeAPI.is_SaveParameters(int hCam, byte[] filename) => is_SaveParameters(hCam, filename);

    int uEyeAPI.is_SetAutoParameter(int hCam, int param, ref double pval1, ref double pval2) => is_SetAutoParameter(hCam, param, ref pval1, ref pval2);

    int uEyeAPI.is_DirectRenderer(int hCam, uint nMode, byte[] pParam, uint SizeOfParam) => is_DirectRenderer(hCam, nMode, pParam, SizeOfParam);

    int uEyeAPI.is_SetIOMask(int hCam, int nMask) => is_SetIOMask(hCam, nMask);

    int uEyeAPI.is_SetIO(int phCam, int nIO) => is_SetIO(phCam, nIO);

    int uEyeAPI.is_SetFlashStrobe(int hCam, int nMode, int nField) => is_SetFlashStrobe(hCam, nMode, nField);

    int uEyeAPI.is_GetSensorInfo(int hCam, ref SENSORINFO pSensorInfo) => is_GetSensorInfo(hCam, ref pSensorInfo);

    int uEyeAPI.is_EnableMessage(int hCam, int which, IntPtr hWnd) => is_EnableMessage(hCam, which, hWnd);

    int uEyeAPI.is_SetHardwareGain(int hCam, int nMaster, int nRed, int nGreen, int nBlue) => is_SetHardwareGain(hCam, nMaster, nRed, nGreen, nBlue);

    int uEyeAPI.is_SetColorMode(int hCam, int ColorMode) => is_SetColorMode(hCam, ColorMode);

    int uEyeAPI.is_SetFrameRate(int hCam, double FPS, ref double newFPS) => is_SetFrameRate(hCam, FPS, ref newFPS);

    int uEyeAPI.is_GetCameraList(byte[] pucl) => is_GetCameraList(pucl);

    int uEyeAPI.is_WriteI2C(int hCam, int nDeviceAddr, int nRegisterAddr, byte[] pbData, int nLen) => is_WriteI2C(hCam, nDeviceAddr, nRegisterAddr, pbData, nLen);

    int uEyeAPI.is_ReadI2C(int hCam, int nDeviceAddr, int nRegisterAddr, byte[] pbData, int nLen) => is_ReadI2C(hCam, nDeviceAddr, nRegisterAddr, pbData, nLen);

    int uEyeAPI.is_ClearSequence(int hCam) => is_ClearSequence(hCam);

    int uEyeAPI.is_SetExternalTrigger(int hCam, int nTriggerMode) => is_SetExternalTrigger(hCam, nTriggerMode);

    int uEyeAPI.is_SetAllocatedImageMem(int hCam, int width, int height, int bpp, IntPtr pImgMem, ref int id) =>
        is_SetAllocatedImageMem(hCam, width, height, bpp, pImgMem, ref id);

    int uEyeAPI.is_SetBrightness(int hCam, int bright) => is_SetBrightness(hCam, bright);

    int uEyeAPI.is_SetContrast(int hCam, int contrast) => is_SetContrast(hCam, contrast);

    int uEyeAPI.is_SetGamma(int hCam, int mode) => is_SetGamma(hCam, mode);

    int uEyeAPI.is_SetBlCompensation(int hCam, int nEnable, int offset, int reserved) => is_SetBlCompensation(hCam, nEnable, offset, reserved);

    /// <summary>
    /// The wrapper never reassigns factors, so the caller's variable still refers to the same
    /// array, whose elements the export can write.
    /// </summary>
    int uEyeAPI.is_SetColorCorrection(int hCam, int nEnable, ref double[] factors) => is_SetColorCorrection(hCam, nEnable, factors);

    int uEyeAPI.is_SetSaturation(int hCam, int chromU, int chromV) => is_SetSaturation(hCam, chromU, chromV);

    int uEyeAPI.is_SetHWGainFactor(int hCam, int nMode, int nFactor) => is_SetHWGainFactor(hCam, nMode, nFactor);

    int uEyeAPI.is_SetColorConverter(int hCam, int ColorMode, int ConvertMode) => is_SetColorConverter(hCam, ColorMode, ConvertMode);

    int uEyeAPI.is_GetColorConverter(int hCam, int ColorMode, ref int pCurrentConvertMode, ref int pDefaultConvertMode, ref int pSupportedConvertModes) =>
        is_GetColorConverter(hCam, ColorMode, ref pCurrentConvertMode, ref pDefaultConvertMode, ref pSupportedConvertModes);

    int uEyeAPI.is_RenderBitmap(int hCam, int MemID, int hWnd, int mode) => is_RenderBitmap(hCam, MemID, hWnd, mode);

    int uEyeAPI.is_UnlockSeqBuf(int hCam, int nNum, IntPtr pcMem) => is_UnlockSeqBuf(hCam, nNum, pcMem);

    int uEyeAPI.is_LockSeqBuf(int hCam, int nNum, IntPtr pcMem) => is_LockSeqBuf(hCam, nNum, pcMem);

    int uEyeAPI.is_AddToSequence(int hCam, IntPtr pMem, int nId) => is_AddToSequence(hCam, pMem, nId);

    int uEyeAPI.is_GetActSeqBuf(int hCam, ref int pnNum, ref IntPtr ppcMem, ref IntPtr ppcMemLast) =>
        is_GetActSeqBuf(hCam, ref pnNum, ref ppcMem, ref ppcMemLast);

    int uEyeAPI.is_SetImageSize(int hCam, int X, int Y) => is_SetImageSize(hCam, X, Y);

    int uEyeAPI.is_StopLiveVideo(int hCam, int mode) => is_StopLiveVideo(hCam, mode);

    int uEyeAPI.is_CopyImageMem(int hCam, IntPtr pcSource, int nID, IntPtr pcDest) => is_CopyImageMem(hCam, pcSource, nID, pcDest);

    int uEyeAPI.is_GetError(int hCam, ref int pErr, out IntPtr ppcErr) => is_GetError(hCam, ref pErr, out ppcErr);

    /// <summary>
    /// The structure size is forwarded exactly as the caller gave it.
    /// </summary>
    int uEyeAPI.is_GetCaptureErrorInfo(int hCam, ref UEYE_CAPTURE_ERROR_INFO pCaptureErrorInfo, int SizeCaptureErrorInfo) =>
        is_GetCaptureErrorInfo(hCam, ref pCaptureErrorInfo, SizeCaptureErrorInfo);

    int uEyeAPI.is_ResetCaptureErrorInfo(int hCam) => is_ResetCaptureErrorInfo(hCam);

    /// <summary>
    /// The uint result passes straight through with no status check.
    /// </summary>
    uint uEyeAPI.is_GetDLLVersion() => is_GetDLLVersion();

    /// <summary>
    /// Pointer and size are forwarded unchanged, so the caller alone keeps them in agreement.
    /// </summary>
    int uEyeAPI.is_HotPixel(int hCam, uint nCommand, IntPtr pParam, uint nSizeOfParam) => is_HotPixel(hCam, nCommand, pParam, nSizeOfParam);

    #endregion Calling functions
}
