namespace Silhouette.Connect.Services
{
    using System;
    using Galtetec.Scanner;
    using Silhouette.Common.EventAggregation;
    using Silhouette.Connect.Star1;

    /// <summary>
    /// The one set of camera controllers of the program. It is set up after a login and disposed on the login
    /// screen and at exit, so cameras only talk to the program while a user is signed in.
    /// </summary>
    public static class CameraControllerInstance
    {
        private static readonly object LockObject = new object();
        private static CameraControllers cameraControllers;

        public static void InitialiseCameraControllerIfRequired()
        {
            lock (LockObject)
            {
                if (cameraControllers != null)
                {
                    return;
                }

                Log.Info("Initialising camera controller.");
                var eventAggregator = Program.WindsorContainer.Resolve<IEventAggregator>();
                try
                {
                    cameraControllers = CameraControllerFactory.Create(new Star1ScannerSettings(), new Uri(M2ConnectionConstants.SilhouetteWebUrl), eventAggregator);
                }
                finally
                {
                    Program.WindsorContainer.Release(eventAggregator);
                }
            }
        }

        public static void DisposeCameraControllerIfRequired()
        {
            lock (LockObject)
            {
                if (cameraControllers == null)
                {
                    return;
                }

                Log.Info("Disposing camera controller.");
                cameraControllers.Dispose();
                cameraControllers = null;
            }
        }
    }
}
