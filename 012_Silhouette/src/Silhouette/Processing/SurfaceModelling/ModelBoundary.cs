using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Galtetec.Geometry;

namespace Silhouette.Processing.SurfaceModelling
{
    /// <summary>
    /// A model of a closed boundary drawn on the image of the wound.
    /// </summary>
    public class ModelBoundary
    {
        /// <summary>
        /// The boundary gets a type once it has be measured as a wound.
        /// </summary>
        public BoundaryType BoundaryType { get; set; }

        /// <summary>
        /// Create a boundary model from the picture coordinates of the vertices of a polygon.
        /// </summary>
        /// <param name="vectors">The vertices of the polygon.</param>
        /// <param name="boundaryType">The type of wound boundary or island that has been measured.</param>
        public ModelBoundary(List<vector> vectors, BoundaryType boundaryType= BoundaryType.Wound)
        {
            this.Vectors = vectors;
            this.Errors = new List<BoundaryError>();
            this.Children = new List<ModelBoundary>();
            this.Parents = new List<ModelBoundary>();
            this.Result = null;
            this.BoundaryType = boundaryType;
        }

        /// <summary>
        /// Create a model from a point boundary.
        /// </summary>
        /// <param name="boundaryType">The type of wound boundary or island that has been measured.</param>
        public ModelBoundary(PointBoundary pointBoundary, BoundaryType boundaryType = BoundaryType.Wound)
        {
            List<PointF> points = new List<PointF>(pointBoundary.PointCount);
            foreach (EditPointF point in pointBoundary.Points)
            {
                points.Add(point.Point);
            }

            List<vector> vectors = points.ToVectorList();
            this.Vectors = vectors;
            this.Errors = new List<BoundaryError>();
            this.Children = new List<ModelBoundary>();
            this.Parents = new List<ModelBoundary>();
            this.Result = null;
            this.BoundaryType = boundaryType;
        }

        /// <summary>
        /// The vertices of yhe boundary in picture coordinates eg u,v.
        /// </summary>
        public List<vector> Vectors { get; set; }

        /// <summary>
        /// A boundary counts as an island only when it has exactly one parent, is still typed as a
        /// wound, has no children of its own and has not been flagged for too deep nesting.
        /// </summary>
        public bool IsIsland => Parent != null && BoundaryType == BoundaryType.Wound && !Children.Any() && !Errors.Contains(BoundaryError.NestingLevelExceeded);

        /// <summary>
        /// Is the wound still whole or is it cut into two parts
        /// </summary>
        public bool IsCutFromWound { get; set; }

        public List<ModelBoundary> Children { get; set; }

        public List<ModelBoundary> Parents { get; set; }

        /// <summary>
        /// Parent is null both for a top-level boundary and for one nested in more than one
        /// boundary, so only a single enclosing boundary is treated as a parent.
        /// </summary>
        public ModelBoundary Parent => Parents.Count() == 1 ? Parents[0] : null;

        private MeasureResult result;

        public MeasureResult Result
        {
            get => result;
            set
            {
                result = value;
                if (value != null)
                {
                    // Setting a result snapshots the vertices, and the parent's vertices for an
                    // island, so later edits can be detected by ResultValid.
                    ResultTag = new ModelBoundaryState(this);
                }
                else
                {
                    ResultTag = null;
                }
            }
        }

        public ModelBoundaryState ResultTag { get; set; }


        public bool ResultValid
        {
            get
            {
                var newState = new ModelBoundaryState(this);
                // A result stays valid only while the vertices, and the parent's vertices for an
                // island, still match the snapshot taken when it was set.
                return Result != null && ResultTag.Equals(newState);
            }
        }

        public List<BoundaryError> Errors { get; set; }

        public bool IsMeasurable
        {
            get
            {
                if (IsIsland)
                {
                    // An island can only be measured when its parent is also free of errors,
                    // because its measurement depends on the enclosing wound.
                    return Errors.Count == 0 && Parent.Errors.Count == 0;
                }

                return Errors.Count == 0;
            }
        }

        /// <summary>
        /// Does this boundary self-intersect at any point.
        /// </summary>
        public bool SelfIntersecting
        {
            get
            {
                polygon polygon1 = new polygon(Vectors);
                return polygon1.SelfIntersecting;
            }
        }

        public double Area
        {
            get
            {
                polygon polygon1 = new polygon(Vectors);
                return polygon1.Area;
            }
        }

        /// <summary>
        ///  A general purpose function to find the closest point on a model to the given point.
        /// </summary>
        /// <param name="point">A point in picture coordinates eg u,v</param>
        /// <returns>A boundary point on one of the model's segments in picture coordinates eg u,v</returns>
        public vector NearestPoint(vector point)
        {
            // The walk starts from the last vertex so that the closing segment from the last
            // vertex back to the first is also tested.
            vector p = Vectors.Last();
            vector nearest = p;
            double error = (p - point).NormSqr;
            foreach (vector v in Vectors)
            {
                line s = new line(p, v - p);

                // The projection parameter is clamped to 0..1 so the candidate stays on the
                // segment rather than on its infinite line.
                double t = s & point;
                if (t < 0)
                {
                    t = 0;
                }
                else if (t > 1)
                {
                    t = 1;
                }

                vector d = s.Eval(t);
                double dNormSqr = (d - point).NormSqr;

                if (dNormSqr < error)
                {
                    error = dNormSqr;
                    nearest = d;
                }

                p = v;
            }

            return nearest;
        }
    }
}
