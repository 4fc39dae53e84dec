namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// Scan data can have a number of different file formats where only some 
    /// are relevant for the reconstruction.
    /// </summary>
    public enum FileTypes
    {
        /// <summary>
        /// All is zero, so it cannot be tested as a bit and acts as a filter that selects every
        /// file type.
        /// </summary>
        All = 0,
        Image = 1,
        Database = 2,
        Log = 3,
        Fiducial = 4,
        Camera = 5,
        PointCloud = 6,
        XmlZipHeader = 7,

        // The surface modelling helper's names for the auxiliary files above.
        SfmFeatures = Database,
        FiducialJson = Fiducial,
        CameraJson = Camera,
        SfmPointcloud = PointCloud
    }
}
