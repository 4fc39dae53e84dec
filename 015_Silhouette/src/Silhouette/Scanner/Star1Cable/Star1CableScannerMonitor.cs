/*
 * Exposes the cable connection as an IScannerMonitor. A ConnectionManager, built with a serial
 * port helper and three timers, tracks the single cable scanner and is subscribed to the event
 * aggregator. WindowsSessionEvents publishes session and power changes onto the same aggregator.
 * Dispose undoes these steps in reverse order.
 */
using System;
using Silhouette.Common.EventAggregation;
using Galtetec.Scanner;

namespace Silhouette.Scanner.Star1Cable
{
    public sealed class Star1CableScannerMonitor : IScannerMonitor
    {
        private readonly IEventAggregator eventAggregator;
        private readonly ConnectionManager connectionManager;
        private readonly WindowsSessionEvents windowSessionEvents;

        public Star1CableScannerMonitor(
            IScannerMonitorHost host,
            IEventAggregator eventAggregator,
            Galtetec.Scanner.IScannerSettings settings,
            IDataProcessorFactory dataProcessorFactory)
        {
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.connectionManager = new ConnectionManager(host, settings, dataProcessorFactory, new SerialPortHelper(eventAggregator), new SystemThreadingTimer(2 * 1000, 2 * 1000), new SystemThreadingTimer(2 * 1000, -1), new SystemThreadingTimer(4 * 1000, 4 * 1000));
            this.eventAggregator.Subscribe(this.connectionManager);
            this.windowSessionEvents = new WindowsSessionEvents(eventAggregator);
        }
        public void Dispose()
        {
            this.windowSessionEvents.Dispose();
            this.eventAggregator.Unsubscribe(this.connectionManager);
            this.connectionManager.Dispose();
        }

        public ISilhouetteScanner GetScanner(string id)
        {
            throw new NotSupportedException("V3 api?");
        }

        /// <summary>
        /// Returns zero or one scanner, in a new array on each read.
        /// </summary>
        public ISilhouetteScanner[] Scanners
        {
            get
            {
                if (this.connectionManager.Scanner == null)
                {
                    return Array.Empty<ISilhouetteScanner>();
                }
                return new[] { this.connectionManager.Scanner };
            }
        }

        public bool CalibratingCamera
        {
            get => false;
            // Setting false does nothing; only true throws, so clearing the flag always succeeds.
            set
            {
                if (value)
                {
                    throw new InvalidOperationException("Cannot calibrate scanner using the PI cable.");
                }
            }
        }
    }
}
