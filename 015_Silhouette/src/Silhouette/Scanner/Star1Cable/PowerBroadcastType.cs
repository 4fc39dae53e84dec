namespace Silhouette.Scanner.Star1Cable
{
    /// <summary>
    /// The event codes that Windows sends in the wParam of WM_POWERBROADCAST.
    /// </summary>
    public enum PowerBroadcastType
    {
        PBT_APMQUERYSUSPEND = 0x0000,
        PBT_APMQUERYSTANDBY = 0x0001,
        PBT_APMQUERYSUSPENDFAILED = 0x0002,
        PBT_APMQUERYSTANDBYFAILED = 0x0003,
        PBT_APMSUSPEND = 0x0004,
        PBT_APMSTANDBY = 0x0005,
        PBT_APMRESUMECRITICAL = 0x0006,
        PBT_APMRESUMESUSPEND = 0x0007,
        PBT_APMRESUMESTANDBY = 0x0008,
        PBT_APMBATTERYLOW = 0x0009,
        PBT_APMPOWERSTATUSCHANGE = 0x000A,
        PBT_APMOEMEVENT = 0x000B,
        /// <summary>
        /// The codes between 0x000B and 0x0012 are not listed.
        /// </summary>
        PBT_APMRESUMEAUTOMATIC = 0x0012,
        PBT_POWERSETTINGCHANGE = 0x8013
    }
}
