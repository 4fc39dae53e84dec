using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using Galtetec.Scanner.M2;
using log4net;
using Silhouette.Common.EventAggregation;
using Silhouette.Scanner.Star1Cable;

namespace Galtetec.Scanner
{
    /// <summary>
    /// Wrapper around multiple IScannerMonitor instances which handle individual/supported camera hardware.
    /// </summary>
    public sealed class SilhouetteScannerMonitor : Component, IScannerMonitorHost, ISilhouetteScannerMonitor {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SilhouetteScannerMonitor));
        private readonly IM2ScannerDependencies m2Dependencies;
        private bool calibratingCamera;
        private readonly IScannerSettings settings;
        private readonly IEventAggregator eventAggregator;
        private readonly IDataProcessorFactory dataProcessorFactory;

        /// <summary>
        /// Creates an instance of the SilhouetteScannerMonitor.
        /// </summary>
        /// <param name="settings">The scanner settings; must not be null.</param>
        /// <param name="eventAggregator">The event aggregator; must not be null.</param>
        /// <param name="m2Dependencies">The M2 scanner dependencies; when null no M2 monitor is added.</param>
        /// <param name="dataProcessorFactory">The data processor factory; must not be null.</param>
        public SilhouetteScannerMonitor(IScannerSettings settings, IEventAggregator eventAggregator, IM2ScannerDependencies m2Dependencies, IDataProcessorFactory dataProcessorFactory) {
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            // Null m2Dependencies is allowed and only disables the M2 family; the other arguments
            // are required.
            this.m2Dependencies = m2Dependencies;
            this.dataProcessorFactory = dataProcessorFactory ?? throw new ArgumentNullException(nameof(dataProcessorFactory));
        }

        /// <summary>
        /// Signalled when a new device has been detected and is ready to use.
        /// </summary>
        public event SilhouetteScannerDetectionEventHandler DeviceInserted;
        /// <summary>
        /// Signalled when a device has been removed and is no longer available.
        /// </summary>
        public event SilhouetteScannerDetectionEventHandler DeviceRemoved;

        private readonly Dictionary<string, IScannerMonitor> monitors = new Dictionary<string, IScannerMonitor>();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeMonitors();
            }

            base.Dispose(disposing);
        }

        public bool CalibratingCamera
        {
            get { return calibratingCamera; }
            set
            {
                // The value is pushed to every existing child, and the new value is stored so that
                // monitors added later start with it.
                foreach (IScannerMonitor monitor in monitors.Values)
                {
                    monitor.CalibratingCamera = value;
                }

                calibratingCamera = value;
            }
        }

        /// <summary>
        /// All children are disposed and the dictionary is cleared, so Enabled becomes false and a
        /// later enable can add the same keys again without a duplicate-key error.
        /// </summary>
        private void DisposeMonitors()
        {
            try
            {
                foreach (IScannerMonitor monitor in monitors.Values)
                {
                    monitor.Dispose();
                }

                monitors.Clear();
            }
            catch (DllNotFoundException)
            {
                //NOP. This exception occurs if the dll can not be found at creation.
                //     we will just fall through in this case.
            }

        }

        private void AdduEyeScannerMonitor()
        {
            if (settings != null)
            {
                var monitor = new uEyeScannerMonitor(this, settings);
                monitors.Add("uEye", monitor);
                monitor.CalibratingCamera = CalibratingCamera;

                // The scan for cameras that are already attached happens only after the
                // calibrating flag has been set on the new monitor.
                monitor.RefreshScannerList();
            }
        }

        private void AddM2ScannerMonitor()
        {
            if (m2Dependencies != null)
            {
                var monitor = new M2ScannerMonitor(this, eventAggregator, m2Dependencies);
                monitors.Add("M2", monitor);
                monitor.CalibratingCamera = CalibratingCamera;
            }
        }

        private void AddStar1CableMonitor()
        {
            // The Star1Cable family is skipped entirely while calibrating, and it is not added
            // later if calibration ends while the monitor stays enabled.
            if (CalibratingCamera) return;
            if (!settings.EnableStar1Cable)
            {
                Log.Info("Star1Cable scanner is not enabled.");
                return;
            }

            if (!BitConverter.IsLittleEndian)
            {
                Log.Error("Star1Cable is not supported is only supported on little endian devices");
                return;
            }

            var monitor = new Star1CableScannerMonitor(this, eventAggregator, settings, dataProcessorFactory);
            monitors.Add("Star1Cable", monitor);

        }

        public void AddCustomScannerMonitor(IScannerMonitor scannerMonitor, string key)
        {
            if (scannerMonitor == null)
                throw new ArgumentNullException(nameof(scannerMonitor));
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            if (monitors.ContainsKey(key))
                throw new ArgumentException("A monitor with key '" + key + "' already exist.", nameof(key));

            // The calibrating flag is applied after the monitor is added. Custom monitors count
            // toward Enabled and are disposed when the monitor is disabled.
            monitors.Add(key, scannerMonitor);
            scannerMonitor.CalibratingCamera = CalibratingCamera;
        }

        /// <summary>
        /// Gets or sets whether the monitor is working (running) or
        /// not.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // This is true whenever any child monitor exists, including custom ones added
                // while "disabled"; setting Enabled to true is then a no-op.
                return monitors.Count > 0;
            }

            set
            {
                // Nothing is started in the designer, and setting the value it already has does
                // nothing.
                if (DesignMode || value == Enabled)
                {
                    return;
                }

                if (value)
                {
                    try
                    {
                        AdduEyeScannerMonitor();
                    }
                    catch (DllNotFoundException ex)
                    {
                        Log.Error("Camera drivers not found.", ex);
                        // A missing driver DLL tears down every monitor created so far, then
                        // enabling goes on with the families that do not depend on that driver.
                        DisposeMonitors();
                        // No uEye monitor (because no drivers) - ignore exception and continue setting up other monitors   
                    }

                    AddM2ScannerMonitor();
                    AddStar1CableMonitor();
                }
                else
                {
                    DisposeMonitors();
                }
            }
        }

        /// <summary>
        /// Gets an array of active scanners which are being monitored for insertion and removal.
        /// </summary>
        public ISilhouetteScanner[] Scanners
        {
            get
            {
                var actualCameras = new List<ISilhouetteScanner>();

                foreach (IScannerMonitor scannerMonitor in monitors.Values)
                {
                    actualCameras.AddRange(scannerMonitor.Scanners);
                }

                return actualCameras.ToArray();
            }
        }

        /// <summary>
        /// The child passes in the scanner, and it is forwarded to subscribers with this monitor as
        /// the sender.
        /// </summary>
        void IScannerMonitorHost.ScannerInserted(ISilhouetteScanner scanner)
        {
            DeviceInserted?.Invoke(this, scanner);
        }

        void IScannerMonitorHost.ScannerRemoved(ISilhouetteScanner scanner)
        {
            DeviceRemoved?.Invoke(this, scanner);
        }
    }
}
