using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galtetec.Geometry;
using Silhouette.Processing.Utility;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class OBJUtilityTests
    {
        private static OBJUtility.OBJSurface Triangle(string name, double z)
        {
            return new OBJUtility.OBJSurface
            {
                name = name,
                materialName = "lightred",
                verticies = new List<vector> { new vector(0.0, 0.0, z), new vector(1.0, 0.0, z), new vector(0.0, 1.0, z) },
                triangles = new List<int[]> { new[] { 0, 1, 2 } },
                faceNormals = new List<vector> { new vector(0.0, 0.0, 1.0) }
            };
        }

        [Fact]
        public void ExportObj_writes_vertices_and_faces_indexed_across_surfaces()
        {
            // A fresh directory per run. The finally block deletes it even when an assert fails.
            string directory = Path.Combine(Path.GetTempPath(), "obj-" + System.Guid.NewGuid().ToString("N"));
            string objFile = Path.Combine(directory, "mesh.obj");
            try
            {
                OBJUtility.ExportObj(objFile, new List<OBJUtility.OBJSurface> { Triangle("a", 0), Triangle("b", 1) });

                var lines = File.ReadAllLines(objFile);
                Assert.Equal(6, lines.Count(l => l.StartsWith("v ")));
                Assert.Equal(2, lines.Count(l => l.StartsWith("vn ")));
                var faces = lines.Where(l => l.StartsWith("f ")).ToList();
                // OBJ indices are 1-based and count across surfaces: the second triangle uses
                // vertices 4 to 6 and the second normal.
                Assert.Equal(new[] { "f 1//1 2//1 3//1", "f 4//2 5//2 6//2" }, faces);
                // The material file is named after the OBJ file and written beside it.
                Assert.Contains("mtllib mesh.mtl", lines);
                Assert.True(File.Exists(Path.Combine(directory, "mesh.mtl")));
            }
            finally
            {
                if (Directory.Exists(directory))
                    Directory.Delete(directory, true);
            }
        }
    }
}
