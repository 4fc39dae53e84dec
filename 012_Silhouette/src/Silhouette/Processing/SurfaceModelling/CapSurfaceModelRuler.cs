/*
 * Result of a ruler measurement: its UV endpoints, the nullable length, the ruler point cloud, the
 * XYZ path and any modelling error.
 */
using Galtetec.Geometry;
using Silhouette.Processing.DepthProcessing;
using System.Collections.Generic;

namespace Silhouette.Processing.SurfaceModelling
{
    public class CapSurfaceModelRuler
    {
        public CapSurfaceModelError Error { get; internal set; }
        public vector StartUV { get; internal set; }
        public vector EndUV { get; internal set; }
        public double? Length { get; internal set; }
        public Pointcloud RulerPC { get; internal set; }
        public List<vector> PathXYZ { get; internal set; }
    }
}
