namespace Galtetec.Scanner
{
    /// <summary>
    /// The inputs passed to ISilhouetteStarWorkflow.TriggerEvent.
    /// </summary>
    public enum SilhouetteStarTrigger
    {
        SilhouetteStarPluggedIn,
        SilhouetteStarUnplugged,
        TriggerPressed,
        CaptureTimeout,
        DeactivateSilhouetteStar,
        CaptureFinished,
        CaptureFailed
    }
}
