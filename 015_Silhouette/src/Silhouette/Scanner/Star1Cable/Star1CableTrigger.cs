namespace Silhouette.Scanner.Star1Cable
{
    public enum Star1CableTrigger
    {
        /// <summary>
        /// First member, so an unset trigger reads as InitialiseStateMachine.
        /// </summary>
        InitialiseStateMachine,
        WindowsSessionActivated,
        WindowsSessionDeactivated,
        HelloReceived,
        UnsupportedCableVersion,
        CameraPluggedIn,
        CameraUnplugged,
        EnableCamera,
        DisableCamera,
        SerialConnectionClosed
    }
}
