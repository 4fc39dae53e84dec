namespace Silhouette.Common
{
    /// <summary> The types of Silhouette devices.</summary>
    public enum DeviceType
    {
        /// <summary> Used to signify nothing. Should always be replaced by a real type.</summary>
        None = -1,

        SilhouetteCentral,
        SilhouetteConnect = 2,
        SilhouetteLink,
        SilhouetteArchiver,
        M2Camera,

        /// <summary> Special value used in device selection dialogs </summary>
        Any = 256
    }
}
