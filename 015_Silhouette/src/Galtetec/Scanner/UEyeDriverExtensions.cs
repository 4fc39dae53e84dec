/*
 * Extension methods over the uEye driver that turn its status codes into exceptions, find cameras
 * by a unique id and open them, and log diagnostics. A unique id is "uEye-" plus a serial number,
 * matched against the driver's camera list to get the device id passed to InitCamera.
 * GetCameraType opens the camera, reads its sensor info and calls ExitCamera on every path. Any
 * non-success status given to CheckResult logs the driver's last error, capture error counts and
 * the cameras present, then throws IOException. The camera-list methods lock on the driver object.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Scanner.uEye.IDS;

namespace Galtetec.Scanner
{
	internal static class UEyeDriverExtensions
	{
		private static readonly ILog Log = LogManager.GetLogger(
			MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// OR'd into the device id given to InitCamera, so device id 3 becomes 0x8003.
		/// </summary>
		private const int UseDeviceIdFlag = 0x8000;

		/// <summary>
		/// With ignoreErrors set, a failure skips both the logging and the throw.
		/// </summary>
		public static void CheckResult(this uEye driver, uEye.Error ret, bool ignoreErrors = false)
		{
			if (ret == uEye.Error.SUCCESS)
				return;

			if (ignoreErrors)
				return;
			
			// Logging comes before the throw so the diagnostics are recorded even when a caller
			// catches the IOException.
			LogLastCameraErrors(driver);
			
			LogCamerasPresent(driver);

			throw new IOException(string.Format("uEye error: {0}", ret));
		}

		/// <summary>
		/// Returns CameraModel.Unknown when opening the camera or reading sensor info throws
		/// IOException; other exception types still propagate, after ExitCamera has run.
		/// </summary>
		public static CameraModel GetCameraType(this uEye driver, string uniqueId)
		{
			try
			{
				InitialiseCamera(driver, uniqueId);
				var sensorInfo = GetSensorInfo(driver);

				return sensorInfo.GetCameraModel();
			}
			catch (IOException)
			{
			} // Swallow these errors, we instead return an unknown model
			finally
			{
				// Runs on success, on a swallowed error and on a propagating exception alike, so
				// the camera opened by InitialiseCamera is released before returning.
				driver.ExitCamera();
			}

			return CameraModel.Unknown;
		}

		public static void InitialiseCamera(this uEye driver, string uniqueId)
		{
			// When the serial is not in the camera list this is 0, which still goes to InitCamera
			// with the flag set.
			int currentDeviceId = DetermineCurrentDeviceId(driver, uniqueId);

			Log.InfoFormat("Calling InitCamera for device id {0}", currentDeviceId);
			
			var ret = driver.InitCamera(currentDeviceId | UseDeviceIdFlag, IntPtr.Zero);
			CheckResult(driver, ret);
		}

		/// <summary>
		/// Each part is logged only if the driver call that produced it succeeded.
		/// </summary>
		public static void LogLastCameraErrors(this uEye driver)
		{
			// Log last error from camera
			int getErrorReturn = 0;
			IntPtr errorMessagePointer;
			var getErrorResult = driver.GetError(ref getErrorReturn, out errorMessagePointer);
			
			#region Log more detailed failure reason 
			UEYE_CAPTURE_ERROR_INFO error;
			var getErrorInfoReturn = driver.GetCaptureErrorInfo(out error);
			
			if (getErrorInfoReturn == uEye.Error.SUCCESS)
			{
				Log.ErrorFormat("Capture Errors: {0}", error.dwCapErrCnt_Total);
				
				// For details on these error values refer to the IDS manual
				long errorCount = 0;
				
				// Each detail slot is logged under the name written beside it, and only when its
				// count is above zero.
				errorCount = error.adwCapErrCnt_Detail[163];
				if (errorCount > 0) { Log.Error("IS_CAPERR_API_CONVERSION_FAILED - count:" + errorCount); }
				
				errorCount = error.adwCapErrCnt_Detail[165];
				if (errorCount > 0) { Log.Error("IS_CAPERR_API_IMAGE_LOCKED - count:" + errorCount); }
				
				errorCount = error.adwCapErrCnt_Detail[162];
				if (errorCount > 0) { Log.Error("IS_CAPERR_API_NO_DEST_MEM - count:" + errorCount); }
				
				errorCount = error.adwCapErrCnt_Detail[214];
				if (errorCount > 0) { Log.Error("IS_CAPERR_DEV_TIMEOUT - count:" + errorCount); }
				
				errorCount = error.adwCapErrCnt_Detail[180];
				if (errorCount > 0) { Log.Error("IS_CAPERR_DRV_DEVICE_NOT_READY - count:" + errorCount); }
				
				errorCount = error.adwCapErrCnt_Detail[178];
				if (errorCount > 0) { Log.Error("IS_CAPERR_DRV_OUT_OF_BUFFERS - count:" + errorCount); }
				
				errorCount = error.adwCapErrCnt_Detail[228];
				if (errorCount > 0) { Log.Error("IS_CAPERR_ETH_BUFFER_OVERRUN - count:" + errorCount); }
				
				errorCount = error.adwCapErrCnt_Detail[229];
				if (errorCount > 0) { Log.Error("IS_CAPERR_ETH_MISSED_IMAGES - count:" + errorCount); }
				
				errorCount = error.adwCapErrCnt_Detail[199];
				if (errorCount > 0) { Log.Error("IS_CAPERR_USB_TRANSFER_FAILED - count:" + errorCount); }
			}
			#endregion

			if (getErrorResult == uEye.Error.SUCCESS)
			{
				// The pointer is read as ANSI text only after GetError reported success.
				string errorMessage = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(errorMessagePointer);
				Log.ErrorFormat("driver.GetError() returned: '{0}'", errorMessage);
			}
		}

		/// <summary>
		/// Returns true with the first matching entry, or false with a default-constructed info.
		/// </summary>
		public static bool GetCurrentCameraInfo(this uEye driver, string uniqueId, out uEye.UEYE_CAMERA_INFO info)
		{
			lock(driver)
			{
				// Get number of connected cameras
				uEye.UEYE_CAMERA_LIST list = new uEye.UEYE_CAMERA_LIST();
				list.dwCount = 0;
				
				// The first call reads dwCount, which sizes the uci array; the second call then
				// fills those entries.
				var ret = driver.GetCameraList(ref list);
				CheckResult(driver, ret);

				// Create new list with suitable number of elements
				list.uci = new uEye.UEYE_CAMERA_INFO[list.dwCount];
				
				// Query for camera list
				ret = driver.GetCameraList(ref list);
				CheckResult(driver, ret);

				for (var x = 0; x < list.dwCount; x++)
				{
					// The comparison is an exact, case-sensitive string match.
					var displayId = "uEye-" + list.uci[x].SerNo;

					if (displayId == uniqueId)
					{
						Log.InfoFormat("DCDI:     Device id is {0}", list.uci[x].dwDeviceID);
						info = list.uci[x];
						return true;
					}
				}
			}

			info = new uEye.UEYE_CAMERA_INFO();
			return false;
		}

		/// <summary>
		/// Only the count query is made, and its status is not checked; dwCount starts at 0, so 0
		/// is returned if the call does not set it.
		/// </summary>
		public static int GetNumberOfCameras(this uEye driver)
		{
			lock(driver)
			{
				// Get number of connected cameras
				uEye.UEYE_CAMERA_LIST list = new uEye.UEYE_CAMERA_LIST();
				list.dwCount = 0;

				driver.GetCameraList(ref list);

				return (int)list.dwCount;
			}
		}

		/// <summary>
		/// Logs and returns 0 when no camera matches the id.
		/// </summary>
		static int DetermineCurrentDeviceId(uEye driver, string uniqueId)
		{
			Log.InfoFormat("DCDI: Finding device id for scanner with serial number {0}", uniqueId);
			uEye.UEYE_CAMERA_INFO info;

			if (driver.GetCurrentCameraInfo(uniqueId, out info))
				return info.dwDeviceID;

			Log.InfoFormat("DCDI:     The scanner couldn't be found!?!?");
			return 0;
		}

		/// <summary>
		/// On failure CheckResult throws IOException, which GetCameraType catches.
		/// </summary>
		private static SENSORINFO GetSensorInfo(this uEye driver)
		{
			var pinfo = new SENSORINFO();
			var ret = driver.GetSensorInfo(ref pinfo);
			CheckResult(driver, ret);
			return pinfo;
		}
		
			
		/// <summary>
		/// It does not pass its statuses to CheckResult, which calls this method, so a failing
		/// camera list cannot recurse back into it.
		/// </summary>
		private static void LogCamerasPresent(this uEye driver)
		{
			lock(driver)
			{
				// Get number of connected cameras
				uEye.UEYE_CAMERA_LIST list = new uEye.UEYE_CAMERA_LIST();
				list.dwCount = 0;
				
				var ret = driver.GetCameraList(ref list);
				
				// Create new list with suitable number of elements
				list.uci = new uEye.UEYE_CAMERA_INFO[list.dwCount];

				// Query for camera list
				ret = driver.GetCameraList(ref list);
				
				Log.InfoFormat("Logging cameras Present: (count={0})", list.dwCount);
				
				for (var x = 0; x < list.dwCount; x++)
				{
					var displayId = "uEye-" + list.uci[x].SerNo;
					int deviceId = list.uci[x].dwDeviceID;
					
					Log.InfoFormat(" {0} has deviceId = {1}", displayId, deviceId);
				}
			}
		}
	}
}
