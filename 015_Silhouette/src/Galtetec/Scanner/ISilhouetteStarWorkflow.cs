using System;
using System.Threading.Tasks;
using Silhouette.M2.Models;

namespace Galtetec.Scanner
{
    public interface ISilhouetteStarWorkflow : IDisposable
    {
        SilhouetteStarState State { get; }

        /// <summary>
        /// Supplies the callbacks the workflow drives the camera with, and the timer for capture
        /// timeouts.
        /// </summary>
        void Initialize(
            Action deactivateCamera,
            Action activateCamera,
            Func<Task<bool>> captureSdr,
            Func<PatientDto> currentPatient,
            ITimer captureTimeout);

        void TriggerEvent(SilhouetteStarTrigger trigger);
    }
}
