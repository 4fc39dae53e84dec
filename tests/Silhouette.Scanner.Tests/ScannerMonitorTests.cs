using System;
using System.Collections.Generic;
using System.Drawing;
using Galtetec.Scanner;
using Silhouette.Common.EventAggregation;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Scanner.Star1Cable;
using Xunit;

namespace Silhouette.Scanner.Tests
{
    public class ScannerMonitorTests
    {
        [Fact]
        public void Monitor_finds_the_camera_which_previews_and_captures_an_sdr()
        {
            var aggregator = new EventAggregator(new SyncDispatcher());
            var inserted = new List<ISilhouetteScanner>();
            // The third argument is null, and the data processor factory shares the test's
            // aggregator.
            using (var monitor = new SilhouetteScannerMonitor(new TestSettings(), aggregator, null, new DataProcessorFactory(aggregator)))
            {
                monitor.DeviceInserted += (sender, scanner) => inserted.Add(scanner);
                // Enabling the monitor searches for cameras and raises DeviceInserted for each one
                // it finds.
                monitor.Enabled = true;

                var found = Assert.Single(inserted);
                // UniqueId is the serial with a "uEye-" prefix.
                Assert.Equal("uEye-4102000001", found.UniqueId);
                Assert.Equal("4102000001", found.SerialNumber);
                Assert.Equal(CameraModel.SilhouetteStar3MP, found.Model);

                // The camera's memory is blank, as if from the factory before calibration: it is given
                // the design calibration first, and opened again to load it.
                found.Open(null, null);
                var calibration = Silhouette.Processing.Calibration.CalibrationRecord_Star.GetDesignValues(CameraModel.SilhouetteStar3MP);
                calibration.SerialNumber = "4102000001";
                calibration.ModelNumber = (int)CameraModel.SilhouetteStar3MP;
                calibration.RevisionNumber = 2;
                ((SilhouetteScanner)found).WriteCalibrationToCamera(calibration);

                var frames = new List<Bitmap>();
                // The second Open passes a preview callback that collects frames.
                found.Open(null, frames.Add);
                found.Enabled = true;
                var sdr = found.CaptureSDR();
                Assert.NotNull(sdr);
                Assert.Equal(new Size(2048, 1536), sdr.Resolution);
                // The scanner is disposed before the monitor.
                found.Dispose();
            }
        }
    }
}
