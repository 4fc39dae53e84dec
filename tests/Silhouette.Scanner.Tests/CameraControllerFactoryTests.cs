using System;
using Galtetec.Scanner;
using Silhouette.Common.EventAggregation;
using Xunit;

namespace Silhouette.Scanner.Tests
{
    public class CameraControllerFactoryTests
    {
        [Fact]
        public void Create_builds_both_controllers_and_they_dispose_together()
        {
            // One call builds both controllers, and one Dispose on the returned object releases
            // them.
            var controllers = CameraControllerFactory.Create(new TestSettings(), new Uri("http://127.0.0.1:9/"), new EventAggregator(new SyncDispatcher()));

            Assert.NotNull(controllers.CameraController);
            Assert.NotNull(controllers.Star1CableController);
            controllers.Dispose();
        }
    }
}
