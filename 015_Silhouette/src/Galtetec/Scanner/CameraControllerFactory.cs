/*
 * Builds the two camera controllers over one shared set of collaborators. A single sound manager,
 * scanner monitor, central network client and network monitor are handed to both controllers, so
 * they see the same connection and scanner state. Only the settings and the central URI are
 * null-checked; eventAggregator is passed through as given.
 */
using System;
using Silhouette.Common.EventAggregation;
using Silhouette.M2.Models;
using Silhouette.Scanner.Star1Cable;

namespace Galtetec.Scanner
{
    public static class CameraControllerFactory
    {
        public static CameraControllers Create(IScannerSettings scannerSettings, Uri silhouetteCentralUri,
            IEventAggregator eventAggregator)
        {
            if (scannerSettings == null)
            {
                throw new ArgumentNullException(nameof(scannerSettings));
            }

            if (silhouetteCentralUri == null)
            {
                throw new ArgumentNullException(nameof(silhouetteCentralUri));
            }

            var soundManager = new SoundManager();

            var dataProcessorFactory = new DataProcessorFactory(eventAggregator);
            var scannerMonitor =
                new SilhouetteScannerMonitor(scannerSettings, eventAggregator, null, dataProcessorFactory);
            var star1CentralNetwork = new Star1CentralNetwork(silhouetteCentralUri);
            // The network monitor starts its 500 ms polling as soon as it is constructed. UiTimer
            // is a Windows Forms timer, which ticks through the message loop of the thread that
            // creates it.
            var star1CentralNetworkMonitor =
                new Star1CentralNetworkMonitor(star1CentralNetwork, new UiTimer(500), scannerMonitor);
            var star1StarWorkflow = new SilhouetteStarWorkflow();
            var cableConverter = new CableSdrConverter();
            // Both are one-shot timers because the period argument defaults to -1, so each fires
            // once per Start, after 20 s and 1 s respectively.
            var captureTimeout = new SystemThreadingTimer(20000);
            var sdrReceivedTimer = new SystemThreadingTimer(1000);

            var cameraController = new CameraController(silhouetteCentralUri,
                soundManager,
                scannerMonitor,
                star1CentralNetwork,
                star1CentralNetworkMonitor,
                star1StarWorkflow,
                captureTimeout);

            var star1CableController = new Star1CableController(silhouetteCentralUri,
                soundManager,
                scannerMonitor,
                star1CentralNetworkMonitor,
                star1CentralNetwork,
                cableConverter,
                eventAggregator,
                sdrReceivedTimer,
                new SignalRConnectionFactory());

            return new CameraControllers(cameraController, star1CableController);
        }
    }
}
