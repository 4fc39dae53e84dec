/*
 * Defines enumerations for application mode, application type, camera commands and QR code kinds.
 * Each member has an implicit value counting up from zero in declaration order.
 */
namespace Silhouette.M2.Models
{
    using Silhouette.Shared;

    public enum ApplicationMode
    {
        Normal,
        Locked,
        Connect3Activated,
    }

    /// <summary>
    /// Also the type of CameraSettingsModel.ApplicationType. Central, the zero value, is what an
    /// unset field holds.
    /// </summary>
    public enum ApplicationType
    {
        Central,
        Connect,
        Connect3,
        Calibration,
        SightVisionView
    }

    /// <summary>
    /// Values are implicit, so inserting a member mid-list shifts every later number. For example,
    /// Calibration_General is 5 and Calibration_ShareCalibrationFolder is 17.
    /// </summary>
    public enum CameraCommand
    {
        Deactivate,
        Activate,
        Capture,
        Connect3Activate,
        Lock,
        Calibration_General,
        Calibration_Focus,
        Calibration_Flash,
        Calibration_StartCalibration,
        Calibration_Sound,
        Calibration_SaveCalibration,
        Calibration_LaserLed,
        Calibration_LensUniformity,
        Toggle_Mute,
        Calibration_ColorCorrection,
        Calibration_StarSDR,
        Calibration_SaveFocus,
        Calibration_ShareCalibrationFolder
    }

    public enum QrCodeType
    {
        Standard,

        Calibration,

        DhcpSetting,

        MacAddress,

        Ssid,

        AirplaneMode
    }
}
