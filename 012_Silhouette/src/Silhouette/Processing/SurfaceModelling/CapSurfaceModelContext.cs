/*
 * Holds the intermediate and final results of modelling a cap surface for one outline: the outline
 * as supplied and after resampling, its UV and XYZ forms, the point classification and the point
 * clouds split into inside, outline, outside and cap sets. The setters are internal, so only code
 * in this assembly fills the object, and callers read it afterwards.
 */
using Galtetec.Geometry;
using Silhouette.Processing.DepthProcessing;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Silhouette.Processing.SurfaceModelling
{
    public class CapSurfaceModelContext
    {
        public CapSurfaceModelError Error { get; internal set; }
        public List<PointF> SuppliedOutline { get; internal set; }
        public List<PointF> ResampledOutline { get; internal set; }
        public List<vector> OutlineResampledUV { get; internal set; }
        public vector[] OutlineResampledXYZ { get; internal set; }
        public Silhouette.Processing.DepthProcessing.DepthProcessing.PartitionResult[] PointClassification { get; internal set; }
        public Pointcloud InsidePC { get; internal set; }
        public Pointcloud OutlineResampledPC { get; internal set; }
        public Pointcloud OutsidePC { get; internal set; }
        public Pointcloud CapPC { get; internal set; }
        public Pointcloud InsideAndOutlinePC { get; internal set; }
        public Pointcloud CapAndOutlinePC { get; internal set; }
        public Tuple<List<vector>, List<vector>> AxisXYZ { get; internal set; }
    }
}
