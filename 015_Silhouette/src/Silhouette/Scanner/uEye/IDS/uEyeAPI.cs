/*
 * Declares the camera driver calls the scanner code uses: area of interest, pixel clock, exposure,
 * image memory, capture, I/O, color and gain. Every method takes the integer camera handle that
 * is_InitCamera fills in, except is_GetCameraList and is_GetDLLVersion. Each call reports its
 * outcome as a return code. Values the driver hands back come through ref or out parameters or
 * caller-supplied byte arrays. A buffer's pointer and numeric id travel together between the
 * memory calls.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Silhouette.Scanner.uEye.IDS;

namespace Silhouette.Scanner.uEye.IDS
{
    interface uEyeAPI
    {
        #region Function declarations
        #region AOI, PixelClock, Exposure

        /// <summary>
        /// The command picks the operation, and the rectangle is passed by ref so the same struct
        /// can carry coordinates in or out.
        /// </summary>
        int is_AOI(int hCam, int command, ref IS_RECT rect);

        int is_EdgeEnhancement(int hCam, EdgeEnhancementCommand command, ref uint param);

        int is_PixelClock(int hCam, PixelClockCommand command, ref uint param);
        /// <summary>
        /// Array overload, for pixel clock commands whose parameter holds more than one value
        /// rather than a single uint.
        /// </summary>
        int is_PixelClock(int hCam, PixelClockCommand command, ref uint[] param);
        int is_Exposure(int hCam, ExposureCommand command, ref double param);

        #endregion AOI, PixelClock, Exposure

        /// <summary>
        /// phCam is written through the ref, and that handle is what every later call and
        /// is_ExitCamera expect.
        /// </summary>
        int is_InitCamera(ref Int32 phCam, IntPtr hwnd);
        int is_ExitCamera(Int32 hCam);
        int is_FreezeVideo(int hCam, int wait);
        int is_CaptureVideo(int hCam, int Wait);
        int is_SetDisplayMode(int hCam, int mode);
        /// <summary>
        /// The pointer and id both come back through ref; the memory calls here (set, free, copy,
        /// add to sequence) take that pair.
        /// </summary>
        int is_AllocImageMem(int hCam, int width, int height, int bits, ref IntPtr ppcImg, ref int pid);
        int is_FreeImageMem(int hCam, IntPtr pImgMem, int id);
        int is_SetImageMem(int hCam, IntPtr pcImg, int id);
        int is_SetBinning(int hCam, int nMode);
        int is_SetSubSampling(int hCam, int nMode);
        int is_SaveImageMemEx(int hCam, byte[] File, IntPtr pcMem, int nID, int FileFormat, int Param);
        /// <summary>
        /// String overload of the byte-array form above; the attribute asks for the path to be
        /// marshalled as an ANSI null-terminated string.
        /// </summary>
        int is_SaveImageMemEx(int hCam, [MarshalAs(UnmanagedType.LPStr)] string File, IntPtr pcMem, int nID, int FileFormat, int Param);
        int is_SaveParameters(int hCam, byte[] pFilename);
        int is_SetAutoParameter(int hCam, int param, ref double pval1, ref double pval2);
        int is_DirectRenderer(int hCam, uint nMode, byte[] pParam, uint SizeOfParam);
        int is_SetIOMask(int hCam, int nMask);
        int is_SetIO(int phCam, int nIO);
        int is_SetFlashStrobe(int hCam, int nMode, int nField);
        int is_GetSensorInfo(int hCam, ref SENSORINFO pSensorInfo);
        int is_EnableMessage(int hCam, int which, IntPtr hWnd);

        int is_SetHardwareGain(Int32 hCam, int nMaster, int nRed, int nGreen, int nBlue);
        int is_SetColorMode(Int32 hCam, int ColorMode);
        int is_SetFrameRate(int hCam, double FPS, ref double newFPS);
        int is_GetCameraList(byte[] pucl);
        int is_WriteI2C(int hCam, int nDeviceAddr, int nRegisterAddr, byte[] pbData, int nLen);
        int is_ReadI2C(int hCam, int nDeviceAddr, int nRegisterAddr, byte[] pbData, int nLen);
        int is_ClearSequence(int hCam);
        int is_SetExternalTrigger(int hCam, int nTriggerMode);
        int is_SetAllocatedImageMem(int hCam, int width, int height, int bpp, IntPtr pImgMem, ref int id);
        /// <summary>
        /// The message comes back as an unmanaged pointer, so the caller must marshal it to a
        /// managed string itself.
        /// </summary>
        int is_GetError(int hCam, ref int pErr, out IntPtr ppcErr);
        /// <summary>
        /// The size argument tells the driver how many bytes of the struct it may fill.
        /// </summary>
        int is_GetCaptureErrorInfo(int hCam, ref UEYE_CAPTURE_ERROR_INFO pCaptureErrorInfo, int SizeCaptureErrorInfo);
        int is_ResetCaptureErrorInfo(int hCam);
        int is_RenderBitmap(int hCam, int MemID, int hWnd, int mode);
        int is_UnlockSeqBuf(int hCam, int nNum, IntPtr pcMem);
        int is_LockSeqBuf(int hCam, int nNum, IntPtr pcMem);
        /// <summary>
        /// Returns the current sequence buffer number plus pointers to the current and last
        /// buffers.
        /// </summary>
        int is_GetActSeqBuf(int hCam, ref int pnNum, ref IntPtr ppcMem, ref IntPtr ppcMemLast);
        int is_AddToSequence(int hCam, IntPtr pMem, int nId);
        int is_SetImageSize(int hCam, int X, int Y);
        int is_StopLiveVideo(int hCam, int mode);
        int is_CopyImageMem(int hCam, IntPtr pcSource, int nID, IntPtr pcDest);
        int is_SetHWGainFactor(int hCam, int nMode, int nFactor);
        int is_SetColorConverter(int hCam, int ColorMode, int ConvertMode);
        int is_GetColorConverter(int hCam, int ColorMode, ref int pCurrentConvertMode, ref int pDefaultConvertMode, ref int pSupportedConvertModes);
        /// <summary>
        /// Takes no camera handle and returns an unsigned value rather than a status code.
        /// </summary>
        uint is_GetDLLVersion();
        int is_SetBrightness(int hCam, int bright);
        int is_SetContrast(int hCam, int cont);
        int is_SetGamma(int hCam, int gamma);
        int is_SetBlCompensation(int hCam, int nEnable, int offset, int reserved);
        int is_SetColorCorrection(int hCam, int nEnable, ref double[] factors);
        int is_SetSaturation(int hCam, int chromU, int chromV);
        /// <summary>
        /// Parameter block is raw memory plus its byte size, so its layout depends on the command.
        /// </summary>
        int is_HotPixel(Int32 m_hCam, uint nCommand, IntPtr pParam, uint nSizeOfParam);

        #endregion Function declarations
    }
}
