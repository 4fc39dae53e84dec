/*
 * Converts a measured surface mesh into flat numeric lists, and all the work happens in the
 * constructor. Vertex positions become one run of x, y, z doubles, and texture coordinates become
 * a single set of u, v pairs with v flipped. Each of the three triangle lists becomes its own flat
 * integer stream. The properties only hand out the lists the constructor built.
 */
using System;
using System.Collections.Generic;
using Galtetec.Geometry;

namespace Silhouette.DataAccess
{
    public sealed class Model
    {
        readonly IList<int> capFaces;
        readonly IList<int> exteriorFaces;
        readonly Guid id;
        readonly IList<int> interiorFaces;
        /// <summary>
        /// Outer list of texture-coordinate sets; the constructor always stores exactly one set,
        /// holding u, v pairs in vertex order.
        /// </summary>
        readonly IList<IList<double>> uvs;
        /// <summary>
        /// Three doubles per vertex, so vertex i sits at positions 3i, 3i+1 and 3i+2.
        /// </summary>
        readonly IList<double> vertices;

        /// <summary>
        /// Each triangle array is read at indices 0 to 2, so every entry needs at least three
        /// indices; the triangle lists are taken in the order exterior, interior, cap.
        /// </summary>
        public Model(Guid imageCaptureId, List<vector> xyz, List<vector> uv, List<int[]> exterior, List<int[]> interior, List<int[]> cap)
        {
            id = imageCaptureId;

            int vertexCount = xyz.Count;
            vertices = new List<double>(vertexCount * 3);
            foreach (var vector in xyz)
            {
                vertices.Add(vector.x);
                vertices.Add(vector.y);
                vertices.Add(vector.z);
            }

            var uvValues = new List<double>(uv.Count * 2);
            foreach (var vector in uv)
            {
                uvValues.Add(vector.x);
                const double universal3DScannerFlipY = 1.0;
                // The vertical coordinate is mirrored within the unit range, so a y of 0.25 is
                // stored as 0.75.
                uvValues.Add(universal3DScannerFlipY - vector.y);
            }

            uvs = new List<IList<double>> {uvValues};

            interiorFaces = new List<int>(interior.Count * 3);
            foreach (var interiorTriangle in interior)
            {
                // Each triangle is written as seven values: the 8 marker, its three indices, then
                // the same three indices again, so triangle {4, 5, 6} becomes 8, 4, 5, 6, 4, 5, 6.
                InteriorFaces.Add(8);
                InteriorFaces.Add(interiorTriangle[0]);
                InteriorFaces.Add(interiorTriangle[1]);
                InteriorFaces.Add(interiorTriangle[2]);
                InteriorFaces.Add(interiorTriangle[0]);
                InteriorFaces.Add(interiorTriangle[1]);
                InteriorFaces.Add(interiorTriangle[2]);
            }

            exteriorFaces = new List<int>(exterior.Count * 3);
            foreach (var exteriorTriangle in exterior)
            {
                exteriorFaces.Add(8);
                exteriorFaces.Add(exteriorTriangle[0]);
                exteriorFaces.Add(exteriorTriangle[1]);
                exteriorFaces.Add(exteriorTriangle[2]);
                exteriorFaces.Add(exteriorTriangle[0]);
                exteriorFaces.Add(exteriorTriangle[1]);
                exteriorFaces.Add(exteriorTriangle[2]);
            }

            capFaces = new List<int>(cap.Count * 3);
            foreach (var capTriangle in cap)
            {
                capFaces.Add(8);
                capFaces.Add(capTriangle[0]);
                capFaces.Add(capTriangle[1]);
                capFaces.Add(capTriangle[2]);
                capFaces.Add(capTriangle[0]);
                capFaces.Add(capTriangle[1]);
                capFaces.Add(capTriangle[2]);
            }
        }

        public IList<int> CapFaces => capFaces;

        public IList<int> ExteriorFaces => exteriorFaces;

        public Guid Id => id;

        public IList<int> InteriorFaces => interiorFaces;

        public IList<IList<double>> Uvs => uvs;

        public IList<double> Vertices => vertices;
    }
}
