/*
 * Records a snapshot of a boundary's vertices, plus its parent's vertices when the boundary is an
 * island, by copying the lists. Comparing a stored snapshot with a fresh one shows whether a
 * measurement taken earlier still matches the current geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galtetec.Geometry;

namespace Silhouette.Processing.SurfaceModelling
{
    public class ModelBoundaryState : IEquatable<ModelBoundaryState>
    {
        private readonly List<vector> vectors;
        /// <summary>
        /// Stays null unless the boundary was an island when captured.
        /// </summary>
        private readonly List<vector> parentVectors;

        public ModelBoundaryState(ModelBoundary boundary)
        {
            if (boundary != null)
            {
                vectors = new List<vector>(boundary.Vectors);
                if (boundary.IsIsland)
                {
                    parentVectors = new List<vector>(boundary.Parent.Vectors);
                }
            }
        }

        public bool Equals(ModelBoundaryState other)
        {
            if (other == null)
            {
                return false;
            }

            return SameVectors(vectors, other.vectors) && SameVectors(parentVectors, other.parentVectors);
        }

        /// <summary>
        /// Lists match when both are null, or when both are non-null and hold equal vectors in the
        /// same order. One null list and one non-null list never match.
        /// </summary>
        private bool SameVectors(List<vector> a, List<vector> b)
        {
            if (a!=null && b!=null && a.Count == b.Count)
            {
                if (a.SequenceEqual(b))
                {
                    return true;
                }
            }
            else if (a ==null && b==null)
            {
                return true;
            }

            return false;
        }
    }
}
