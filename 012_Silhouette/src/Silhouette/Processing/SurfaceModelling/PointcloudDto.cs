/*
 * Plain data carriers for point coordinates and per-point error, filled by Pointcloud.ToDto and
 * read back by Pointcloud's constructor.
 */
namespace Silhouette.Processing.SurfaceModelling
{
    public class PointDto
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>
        /// Holds NaN for points that were created without an error value.
        /// </summary>
        public double Error { get; set; }
    }

    public class PointcloudDto
    {
        public PointDto[] Pointcloud { get; set; }
    }
}
