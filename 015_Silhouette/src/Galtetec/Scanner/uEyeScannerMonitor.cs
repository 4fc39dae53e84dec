using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using Silhouette.Processing.ScanDataRecord;

namespace Galtetec.Scanner
{
    /// <summary>
    /// Finds the cameras the uEye driver lists, makes a scanner for each by its sensor size, and
    /// tells the host when one arrives or goes. The list is refreshed on the UI timer.
    /// </summary>
    internal sealed class uEyeScannerMonitor : IScannerMonitor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(uEyeScannerMonitor));
        /// <summary>
        /// Period handed to UiTimer between camera list refreshes.
        /// </summary>
        private const int RefreshInterval = 2000;

        private readonly IScannerMonitorHost host;
        private readonly IScannerSettings settings;
        private readonly uEye driver = new uEye();
        /// <summary>
        /// Keyed by unique id ("uEye-" plus serial number). Every access locks on this dictionary.
        /// </summary>
        private readonly Dictionary<string, SilhouetteScanner> scanners = new Dictionary<string, SilhouetteScanner>();
        private readonly UiTimer refreshTimer;

        public uEyeScannerMonitor(IScannerMonitorHost host, IScannerSettings settings)
        {
            this.host = host ?? throw new ArgumentNullException(nameof(host));
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));

            refreshTimer = new UiTimer(RefreshInterval) { Enabled = true };
            refreshTimer.Elapsed += RefreshTimerOnElapsed;
        }

        public bool CalibratingCamera { get; set; }

        public ISilhouetteScanner[] Scanners
        {
            get
            {
                lock (scanners)
                {
                    return scanners.Values.Cast<ISilhouetteScanner>().ToArray();
                }
            }
        }

        public ISilhouetteScanner GetScanner(string id)
        {
            lock (scanners)
            {
                return scanners.TryGetValue(id, out var scanner) ? scanner : null;
            }
        }

        /// <summary>
        /// Reports each newly listed camera as inserted and each camera no longer listed as
        /// removed.
        /// </summary>
        public void RefreshScannerList()
        {
            // The driver is read under its own lock, and that lock is released before the scanners
            // lock is taken. This method never holds both at once.
            var listed = new Dictionary<string, uEye.UEYE_CAMERA_INFO>();
            lock (driver)
            {
                // The array is sized from the count at this moment. A camera added before
                // GetCameraList runs cannot overflow it, because the loop below also stops at the
                // array length.
                var list = new uEye.UEYE_CAMERA_LIST { uci = new uEye.UEYE_CAMERA_INFO[driver.GetNumberOfCameras()] };
                driver.CheckResult(driver.GetCameraList(ref list));
                for (var i = 0; i < list.dwCount && i < list.uci.Length; i++)
                {
                    // Two entries with the same serial number give one key, and the later entry
                    // wins.
                    listed["uEye-" + list.uci[i].SerNo] = list.uci[i];
                }
            }

            List<SilhouetteScanner> removed;
            lock (scanners)
            {
                // Removals are collected under the lock, and Forget runs after it is released. The
                // host's callbacks therefore run without the scanners lock held.
                removed = scanners.Where(s => !listed.ContainsKey(s.Key)).Select(s => s.Value).ToList();
            }
            foreach (var scanner in removed)
            {
                Forget(scanner);
            }

            foreach (var camera in listed)
            {
                bool known;
                lock (scanners)
                {
                    known = scanners.ContainsKey(camera.Key);
                }
                if (!known)
                {
                    // Built outside the scanners lock. An unsupported camera gives null, is never
                    // stored, and is tried again on every refresh.
                    var scanner = CreateScanner(camera.Key, camera.Value);
                    if (scanner != null)
                    {
                        lock (scanners)
                        {
                            // Stored before the host is told, so GetScanner already finds it
                            // inside ScannerInserted.
                            scanners[camera.Key] = scanner;
                        }
                        SilhouetteScanner.AddScanner(scanner);
                        scanner.SetPresent(true);
                        host.ScannerInserted(scanner);
                    }
                }
            }
        }

        /// <summary>
        /// A scanner that failed to open is dropped and reported removed; it is found again on
        /// the next refresh.
        /// </summary>
        internal void RemoveMisbehavingScanner(SilhouetteScanner scanner)
        {
            Log.WarnFormat("Removing misbehaving scanner {0}", scanner.UniqueId);
            Forget(scanner);
        }

        public void Dispose()
        {
            refreshTimer.Elapsed -= RefreshTimerOnElapsed;
            refreshTimer.Dispose();
            lock (scanners)
            {
                // Scanners still present are not reported to the host as removed.
                scanners.Clear();
            }
        }

        private void RefreshTimerOnElapsed(object sender, EventArgs e)
        {
            // Exceptions are caught so that a failing driver call does not escape the timer
            // handler. The next tick tries again.
            try
            {
                RefreshScannerList();
            }
            catch (Exception ex)
            {
                Log.Warn("Refreshing the uEye camera list failed", ex);
            }
        }

        private void Forget(SilhouetteScanner scanner)
        {
            lock (scanners)
            {
                // Only the call that actually removes the entry reports it. A scanner dropped both
                // by a refresh and as misbehaving is reported once.
                if (!scanners.Remove(scanner.UniqueId))
                {
                    return;
                }
            }
            scanner.SetPresent(false);
            host.ScannerRemoved(scanner);
        }

        /// <summary>
        /// The sensor size picks the scanner type. The scanner's serial number is the camera's, as
        /// its unique id says; the revision comes from the calibration record in the camera's
        /// memory, and a camera without a readable record counts as revision 0.
        /// </summary>
        private SilhouetteScanner CreateScanner(string uniqueId, uEye.UEYE_CAMERA_INFO info)
        {
            CameraModel model;
            lock (driver)
            {
                model = driver.GetCameraType(uniqueId);
            }

            var description = ScannerInfo.CameraModelToString(model);
            SilhouetteScanner scanner;
            switch (model)
            {
                case CameraModel.SilhouetteStar3MP:
                    scanner = new uEyeScanner(this, uniqueId, description, null, info.SerNo, settings, info.Model, info.SerNo);
                    break;
                case CameraModel.SilhouetteStar5MP:
                    scanner = new uEyeScanner5MP(this, uniqueId, description, null, info.SerNo, settings, info.Model, info.SerNo);
                    break;
                default:
                    Log.WarnFormat("Camera {0} ({1}) is not a supported scanner", uniqueId, info.Model);
                    return null;
            }

            // Stays 0 if the calibration record can't be read.
            var revision = 0;
            try
            {
                revision = scanner.Calibration.RevisionNumber;
            }
            catch (Exception ex)
            {
                Log.Warn($"Unable to read the calibration record of camera {uniqueId}", ex);
            }
            // Always two digits, e.g. 3 gives "03" and 12 gives "12".
            scanner.Revision = revision.ToString("00", CultureInfo.InvariantCulture);
            return scanner;
        }
    }
}
