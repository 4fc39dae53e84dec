namespace Silhouette.Api.QrCode.Dtos
{
    /// <summary>
    /// What a set-up QR code tells the camera to do; the first tab-separated field of the
    /// encrypted QR text, as its number.
    /// </summary>
    public enum ActionType
    {
        Configure,
        UseDhcp,
        ConfigureMacAddress,
        ConfigureSsid,
        SetAirplaneModeOff
    }
}
