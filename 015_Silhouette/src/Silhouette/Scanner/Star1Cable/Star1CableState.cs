namespace Silhouette.Scanner.Star1Cable
{
    public enum Star1CableState
    {
        /// <summary>
        /// First member, so an unset state reads as StateMachineInitialising.
        /// </summary>
        StateMachineInitialising,
        NotConnected,
        CableNotSupported,
        WindowsInactive,
        SerialPortConnected,
        CameraConnected,
        CameraEnabled
    }
}
