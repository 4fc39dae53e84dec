namespace Silhouette.Common
{
    /// <summary> The types of Silhouette devices.</summary>
    public enum DeviceType
    {
        /// <summary> Used to signify nothing. Should always be replaced by a real type.</summary>
        None = -1,

        /// <summary>
        /// SilhouetteCentral gets 0 because it follows None = -1.
        /// </summary>
        SilhouetteCentral,

        /// <summary> The Silhouette Star camera (Star1), the capture device before the M2 camera.</summary>
        SilhouetteStar = 1,

        SilhouetteConnect = 2,
        /// <summary>
        /// These continue from SilhouetteConnect = 2: Link is 3, Archiver 4 and M2Camera 5. The
        /// aliases below share these values, so a switch cannot list both an alias and its target,
        /// and ToString may return either name.
        /// </summary>
        SilhouetteLink,
        SilhouetteArchiver,
        M2Camera,

        /// <summary> Not yet known. Same as <see cref="None"/>.</summary>
        Unspecified = None,

        /// <summary> The Connect program when it contacts the sync server. Same as <see cref="SilhouetteConnect"/>.</summary>
        LIQUIDAUDITOR = SilhouetteConnect,

        /// <summary> The camera that takes software upgrades. Same as <see cref="M2Camera"/>.</summary>
        Camera = M2Camera,

        /// <summary> Same as <see cref="M2Camera"/>.</summary>
        SilhouetteM2Camera = M2Camera,

        /// <summary> The SilhouetteStar 2 (the M2 camera). Same as <see cref="M2Camera"/>.</summary>
        SilhouetteStar2 = M2Camera,

        /// <summary> The SilhouetteStar 2 patches' device type. Same as <see cref="M2Camera"/>.</summary>
        Silhouette2EvolutionsSG30 = M2Camera,

        /// <summary> Special value used in device selection dialogs </summary>
        Any = 256
    }
}
