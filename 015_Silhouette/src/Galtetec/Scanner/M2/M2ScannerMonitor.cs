using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.EventAggregation;

namespace Galtetec.Scanner.M2
{
    /// <summary>
    /// Holds the M2 scanners reported to the host. Nothing in the program supplies M2 dependencies
    /// yet, so no M2 scanner is ever found.
    /// </summary>
    public sealed class M2ScannerMonitor : IScannerMonitor
    {
        private readonly IScannerMonitorHost host;
        private readonly IEventAggregator eventAggregator;
        private readonly IM2ScannerDependencies dependencies;
        private readonly List<ISilhouetteScanner> scanners = new List<ISilhouetteScanner>();

        public M2ScannerMonitor(IScannerMonitorHost host, IEventAggregator eventAggregator, IM2ScannerDependencies dependencies)
        {
            this.host = host ?? throw new ArgumentNullException(nameof(host));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the list and keep a valid array after Dispose
        /// clears it.
        /// </summary>
        public ISilhouetteScanner[] Scanners => scanners.ToArray();

        /// <summary>
        /// Only stored; nothing in this class reads it.
        /// </summary>
        public bool CalibratingCamera { get; set; }

        public ISilhouetteScanner GetScanner(string id)
        {
            // Null when no scanner has this id; among duplicate ids the first added wins.
            return scanners.FirstOrDefault(s => s.UniqueId == id);
        }

        public void Dispose()
        {
            // The host is told of each scanner before the list is cleared, so a second Dispose
            // reports nothing.
            foreach (var scanner in scanners)
            {
                host.ScannerRemoved(scanner);
            }
            scanners.Clear();
        }
    }
}
