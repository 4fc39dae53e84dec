namespace Silhouette.Scanner.Star1Cable
{
    public enum Star1CableCommand
    {
        /// <summary>
        /// Unknown is the first member, so it is the enum's default value.
        /// </summary>
        Unknown,
        CameraUnplugged,
        CameraPluggedIn,
        TriggerPressed,
        SdrPacket,
        Hello,
        HelloResponse,
        EnableCamera,
        DisableCamera,
        SensorInfo,
        SdrPaketResponse,
        ConfigurationSettings
    }
}
