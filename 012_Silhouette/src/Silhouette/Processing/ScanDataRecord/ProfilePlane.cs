namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// The laser plane a profile belongs to
    /// </summary>
    public enum ProfilePlane
    {
        /// <summary>
        /// Laser 2
        /// </summary>
        Laser2 = 0,

        /// <summary>
        /// The left laser, same as <see cref="Laser2"/>
        /// </summary>
        LeftLaser = 0,

        /// <summary>
        /// Laser 1
        /// </summary>
        Laser1 = 1,

        /// <summary>
        /// The right laser, same as <see cref="Laser1"/>
        /// </summary>
        RightLaser = 1,

        /// <summary>
        /// Laser 3
        /// </summary>
        Laser3 = 2
    }
}
