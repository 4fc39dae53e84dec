/*
 * Groups a CameraController and a Star1CableController so that one Dispose call releases both,
 * camera first. A null member is skipped, because the constructor accepts nulls without checking.
 */
using System;
using Galtetec.Scanner;
using Silhouette.Scanner.Star1Cable;

namespace Galtetec.Scanner
{
    public sealed class CameraControllers : IDisposable
    {
        public CameraController CameraController { get; }
        public Star1CableController Star1CableController { get; }

        public CameraControllers(CameraController cameraController
            , Star1CableController star1CableController)
        {
            CameraController = cameraController;Star1CableController = star1CableController;
        }

        public void Dispose()
        {
            CameraController?.Dispose();
            Star1CableController?.Dispose();
        }
    }
}
