/*
 * Writes triangle surfaces and polylines to a Wavefront OBJ file, with a companion MTL material
 * file and, when textured surfaces exist, a JPEG texture. ExportObj concatenates every surface's
 * vertices, normals and texture coordinates into shared lists, recording where each surface
 * starts, then appends the polyline vertices after them. FacetGroup and PolylineGroup convert each
 * object's zero-based local indices into the one-based global indices OBJ expects by adding those
 * start offsets plus one. MaterialsColours and MaterialsTexture supply the materials that the
 * usemtl lines name. The texture and MTL files are written before the OBJ file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Galtetec.Geometry;

namespace Silhouette.Processing.Utility
{
    public class OBJUtility
    {
        /// <summary>
        /// One mesh. triangles hold zero-based indices into verticies, and the same indices are
        /// used for vertexNormals and textureVerticies, so those lists run parallel to verticies.
        /// faceNormals has one entry per triangle.
        /// </summary>
        public class OBJSurface
        {
            public string name;
            public string materialName;
            public List<vector> verticies;
            public List<int[]> triangles;   // Used as indices into Verticies.
            public List<vector> faceNormals;
            public List<vector> vertexNormals;
            public List<vector> textureVerticies;
        }

        /// <summary>
        /// A polyline written as an OBJ "l" element; closeLoop repeats the first point at the end.
        /// </summary>
        public class OBJLine
        {
            public string name;
            public List<vector> verticies;
            public bool closeLoop;
        }

        /// <summary>
        /// Selects which normals a surface contributes. It is chosen per surface in ExportObj and
        /// used by FacetGroup to pick each corner's normal index.
        /// </summary>
        public enum Normals
        {
            none,
            face,
            vertex
        }

        /// <summary>
        /// Export a polygonal model (.obj wavefront) given the filename and descriptions of 3d objects
        /// </summary>
        /// <param name="objFilename">The output .obj filename. Directory is also created if it doesn't exist. Other files are based on this name eg: filename.obj, filename.mtl and filename_Texture.jpg</param>
        /// <param name="surfaces">List of polygons to write to file</param>
        /// <param name="lines">List of polylines to write to file</param>
        /// <param name="texture">Texture to colour the surface with</param>
        public static void ExportObj(string objFilename, List<OBJSurface> surfaces = null, List<OBJLine> lines = null, Bitmap texture = null)
        {
            // Passing null for surfaces acts like an empty list, and the per-surface arrays below
            // are then empty.
            int surfaceCount = surfaces?.Count ?? 0;            
            var vertexList = new List<vector>();
            // vertexOffsets[i] is the index in vertexList of surface i's first vertex.
            // normalOffsets and textOffsets record the same for normals and texture coordinates.
            var vertexOffsets = new int[surfaceCount];
                        
            var normals = new List<vector>();
            var normalTypes = new Normals[surfaceCount];
            var normalOffsets = new int[surfaceCount];
                        
            var texCoords = new List<vector>();
            var hasTexCoords = new bool[surfaceCount];
            var textOffsets = new int[surfaceCount];

            /// For convenience, all vertexes are inserted into one big list and an id is assinged to each. Regardless of geoObject parent.
            /// Eg: cube[0] uses vertex 0-7 but cube[1] uses vertex 8-15. Vertex indices/offsets are also kept for writing geometry group.
            for (int i = 0; i < surfaceCount; ++i)
            {
                vertexOffsets[i] = vertexList.Count;
                vertexList.AddRange(surfaces[i].verticies);
                // Vertex normals take precedence over face normals when a surface has both. A
                // surface with neither gets Normals.none, and its normalOffsets entry stays 0.
                if (surfaces[i].vertexNormals != null)
                {
                    normalTypes[i] = Normals.vertex;
                    normalOffsets[i] = normals.Count;
                    normals.AddRange(surfaces[i].vertexNormals);
                }
                else if (surfaces[i].faceNormals != null)
                {
                    normalTypes[i] = Normals.face;
                    normalOffsets[i] = normals.Count;
                    normals.AddRange(surfaces[i].faceNormals);
                }
                else
                {
                    normalTypes[i] = Normals.none;
                }

                // Texture coordinates are pooled the same way; for example, surfaces with 4 and 6
                // texture vertices get offsets 0 and 4.
                if (surfaces[i].textureVerticies != null)
                {
                    hasTexCoords[i] = true;
                    textOffsets[i] = texCoords.Count;
                    texCoords.AddRange(surfaces[i].textureVerticies);
                }
                else
                {
                    hasTexCoords[i] = false;
                }
            }
                   
            // Polyline vertices go after all surface vertices, so their offsets continue the same
            // numbering. A line with null verticies still gets an offset but adds no vertices.
            int[] lineOffsets = null;
            if (lines != null)
            {
                lineOffsets = new int[lines.Count];
                for (int i = 0; i < lines.Count; ++i)
                {
                    lineOffsets[i] = vertexList.Count;
                    if (lines[i].verticies != null)
                    {
                        vertexList.AddRange(lines[i].verticies);
                    }
                }
            }

            // Check whether the texture is valid
            if (texture == null || texture.Width <= 0 || texture.Height <= 0)
            {
                // Without a usable texture no surface counts as textured: no JPEG is saved, no
                // woundbed material is written, and faces get no texture index.
                for (int i = 0; i < hasTexCoords.Length; ++i)
                {
                    hasTexCoords[i] = false;
                }
            }

            /// Output the model files
            var directory = Path.GetDirectoryName(objFilename);
            // CreateDirectory does nothing when the directory already exists.
            Directory.CreateDirectory(directory);
            // The texture and MTL names come from the OBJ file name, so scan.obj gives
            // scan_Texture.jpg and scan.mtl, all in the same directory.
            var textureFilename = Path.GetFileNameWithoutExtension(objFilename) + "_Texture.jpg";
            if (hasTexCoords.Any(o => o == true))
            {
                texture.Save(Path.Combine(directory, textureFilename), ImageFormat.Jpeg);
            }
            var mtlFilename = Path.GetFileNameWithoutExtension(objFilename) + ".mtl";

            var mtllib = new StringBuilder();
            mtllib.Append(MaterialsColours());
            if (hasTexCoords.Any(o => o == true))
            {
                // The woundbed material is added only when some surface is textured, which matches
                // FacetGroup switching those surfaces to woundbed.
                mtllib.Append(MaterialsTexture(textureFilename));
            }            
            File.WriteAllText(Path.Combine(directory, mtlFilename), mtllib.ToString());

            var objfile = new StringBuilder();
            objfile.AppendLine("# Source: Silhouette by GALTETEC Medical Ltd");
            objfile.AppendLine();
            // The mtllib line names the MTL file without a directory, so it is looked up beside
            // the OBJ file.
            objfile.AppendLine("mtllib " + mtlFilename);
                        
            // All vertices.
            objfile.AppendLine();
            objfile.AppendLine($"# {vertexList.Count} total vertices");
            // Every vertex is written once, in list order, so the k-th "v" record is global index
            // k, counting from 1.
            foreach (var v in vertexList)
            {
                objfile.AppendLine($"v {v.x} {v.y} {v.z}");
            }

            // All normals.
            objfile.AppendLine();
            objfile.AppendLine($"# {normals.Count} total normals");
            foreach (var n in normals)
            {
                objfile.AppendLine($"vn {n.x} {n.y} {n.z}");
            }

            // All Texture Coordinates.
            if (hasTexCoords.Any(o => o == true))
            {
                objfile.AppendLine();
                objfile.AppendLine($"# {texCoords?.Count ?? 0} texture vertices);");
                foreach (var vt in texCoords)
                {
                    // The v coordinate is written as 1 - y, which flips the vertical texture axis;
                    // a point at y 0.25 is written as 0.75.
                    objfile.AppendLine($"vt {vt.x} {1 - vt.y} {0}");
                }
            }

            // Surfaces            
            for (int i = 0; i < surfaceCount; ++i)
            {
                // Each surface is written with its own offsets and flags. hasTexCoords[i] has
                // already been cleared if the texture was unusable.
                objfile.Append(FacetGroup(surfaces[i], vertexOffsets[i], normalTypes[i], normalOffsets[i], textOffsets[i], hasTexCoords[i]));
            }

            // Lines/Polylines
            if (lines != null)
            {
                for (int i = 0; i < lines.Count; ++i)
                {
                    // Lines with null verticies are skipped here, so PolylineGroup never reads
                    // their count.
                    if (lines[i].verticies != null && lines[i].verticies.Count >= 0)
                    {
                        objfile.Append(PolylineGroup(lines[i], lineOffsets[i]));
                    }
                }
            }
            // The OBJ file goes into the same directory under its own file name, after the texture
            // and MTL files.
            File.WriteAllText(Path.Combine(directory, Path.GetFileName(objFilename)), objfile.ToString());
        }

        /// <summary>
        /// Setup the surface geometry facets and write the OBJ to the string builder.
        /// </summary>
        /// <param name="surface">Surface to write to the OBJ.</param>
        /// <param name="vertexOffset">Offset for indexing into the global list of verticies.</param>
        /// <param name="normalType">Type of normals to output</param>
        /// <param name="normalOffset">Offset for indexing into the global list of normals.</param>
        /// <returns>String representing the object in OBJ format</returns>
        private static string FacetGroup(OBJSurface surface, int vertexOffset, Normals normalType, int normalOffset, int textureOffset, bool textureMap)
        {
            var output = new StringBuilder();
            if (surface.triangles != null)
            {
                output.AppendLine();
                output.AppendLine($"# {surface.triangles.Count} {surface.name} facets");
                output.AppendLine("g " + surface.name);

                // Textured surfaces use the woundbed material, whose diffuse map is the saved
                // texture. Other surfaces use their own materialName, which can name one of the
                // MaterialsColours entries.
                var materialName = textureMap ? "woundbed" : surface.materialName;
                output.AppendLine("usemtl " + materialName);
                                
                // Each corner is written as vertex/texture/normal, with empty parts left between
                // the slashes; an untextured corner with a face normal looks like 9//3.
                for (int i = 0; i < surface.triangles.Count; ++i)
                {
                    // Adding vertexOffset plus one turns a local zero-based index into OBJ's
                    // global one-based index, so with offset 8, local corner 0 becomes 9. Texture
                    // indices reuse the same corner indices with textureOffset, so texture
                    // coordinate k belongs to vertex k of the surface.
                    int[] currentTriangle = surface.triangles[i];
                    
                    /// Vertices.
                    var vertex1 = $"{currentTriangle[0] + vertexOffset + 1}";                    
                    var vertex2 = $"{currentTriangle[1] + vertexOffset + 1}";
                    var vertex3 = $"{currentTriangle[2] + vertexOffset + 1}";                    

                    /// Texture Coordinates
                    var texture1 = textureMap ? $"{currentTriangle[0] + textureOffset + 1}" : string.Empty;
                    var texture2 = textureMap ? $"{currentTriangle[1] + textureOffset + 1}" : string.Empty;
                    var texture3 = textureMap ? $"{currentTriangle[2] + textureOffset + 1}" : string.Empty;

                    /// Normal Vectors
                    var normal1 = string.Empty;
                    var normal2 = string.Empty;
                    var normal3 = string.Empty;
                    // Face normals are indexed by triangle number i, so all three corners share
                    // one normal. Vertex normals are indexed like the vertices. With Normals.none
                    // the normal part stays empty.
                    switch (normalType)
                    {
                        case Normals.face:
                            normal1 = $"{i + normalOffset + 1}";
                            normal2 = $"{i + normalOffset + 1}";
                            normal3 = $"{i + normalOffset + 1}";
                            break;

                        case Normals.vertex:
                            normal1 = $"{currentTriangle[0] + normalOffset + 1}";
                            normal2 = $"{currentTriangle[1] + normalOffset + 1}";
                            normal3 = $"{currentTriangle[2] + normalOffset + 1}";
                            break;
                    }                   

                    /// Combined
                    output.AppendLine("f " + vertex1 + "/" + texture1 + "/" + normal1
                                    + " " + vertex2 + "/" + texture2 + "/" + normal2
                                    + " " + vertex3 + "/" + texture3 + "/" + normal3); /// VertexIndex/TextureIndex/NormalIndex   
                }
            }
            return output.ToString();
        }

        private static string PolylineGroup(OBJLine line, int vertexOffset)
        {
            return PolylineGroup(line.name, vertexOffset, line.verticies.Count, line.closeLoop);
        }

        /// <summary>
        /// Writes one "l" element listing count consecutive global indices that start at
        /// vertexOffset + 1. Closing the loop repeats the first index, so offset 10 and count 3
        /// give "l 11 12 13 11". Every line uses the lightred material.
        /// </summary>
        private static string PolylineGroup(string name, int vertexOffset, int count, bool closeEnds)
        {
            var output = new StringBuilder();
            output.AppendLine();
            output.AppendLine($"# {name} - {count} points");
            output.AppendLine("g " + name);
            output.AppendLine("usemtl lightred");

            output.Append("l ");
            for (int i = 0; i < count; i++)
            {
                output.Append($"{i + vertexOffset + 1} ");
            }
            if (closeEnds)
            {
                output.Append($"{vertexOffset + 1}");
            }
            output.AppendLine();
            return output.ToString();
        }

        /// <summary>
        /// Defines the woundbed material with a white diffuse colour, so the texture map alone sets
        /// the colour. The same image serves as both the ambient and the diffuse map and is
        /// referenced by file name only.
        /// </summary>
        private static string MaterialsTexture(string textureFilename)
        {
            var mtllib = new StringBuilder();

            mtllib.AppendLine("newmtl woundbed");
            mtllib.AppendLine("Ka 0.0 0.0 0.0");
            mtllib.AppendLine("Kd 1.0 1.0 1.0");
            mtllib.AppendLine("d 1.0");
            mtllib.AppendLine("illum 2");
            mtllib.AppendLine("map_Ka " + textureFilename);
            mtllib.AppendLine("map_Kd " + textureFilename);
            
            return mtllib.ToString();
        }

        /// <summary>
        /// A fixed set of named colour materials that is always written to the MTL file. Polylines
        /// use lightred, and the rest are available to surfaces through materialName.
        /// </summary>
        private static string MaterialsColours()
        {
            var mtllib = new StringBuilder();
            mtllib.AppendLine("newmtl shinyred");  // red with specular highlight
            mtllib.AppendLine("Ka  0.1986  0.0000  0.0000");
            mtllib.AppendLine("Kd  0.5922  0.0166  0.0000");
            mtllib.AppendLine("Ks  0.5974  0.2084  0.2084");
            mtllib.AppendLine("illum 2");
            mtllib.AppendLine("Ns 100.2237");
            mtllib.AppendLine();

            mtllib.AppendLine("newmtl lightred");
            mtllib.AppendLine("Ns 30");
            mtllib.AppendLine("Ka 0.8 0.4 0.4");
            mtllib.AppendLine("Kd 0.8 0.4 0.4");
            mtllib.AppendLine("Ks 0.8 0.4 0.4");
            mtllib.AppendLine();

            mtllib.AppendLine("newmtl midred");
            mtllib.AppendLine("Ns 30");
            mtllib.AppendLine("Ka 0.7 0.3 0.3");
            mtllib.AppendLine("Kd 0.7 0.3 0.3");
            mtllib.AppendLine("Ks 0.7 0.3 0.3");
            mtllib.AppendLine();

            mtllib.AppendLine("newmtl lightgreen");
            mtllib.AppendLine("Ns 30");
            mtllib.AppendLine("Ka 0.4 0.8 0.4");
            mtllib.AppendLine("Kd 0.4 0.8 0.4");
            mtllib.AppendLine("Ks 0.4 0.8 0.4");
            mtllib.AppendLine();

            mtllib.AppendLine("newmtl midgreen");
            mtllib.AppendLine("Ns 30");
            mtllib.AppendLine("Ka 0.3 0.7 0.3");
            mtllib.AppendLine("Kd 0.3 0.7 0.3");
            mtllib.AppendLine("Ks 0.3 0.7 0.3");
            mtllib.AppendLine();

            mtllib.AppendLine("newmtl lightblue");
            mtllib.AppendLine("Ns 30");
            mtllib.AppendLine("Ka 0.4 0.4 0.8");
            mtllib.AppendLine("Kd 0.4 0.4 0.8");
            mtllib.AppendLine("Ks 0.4 0.4 0.8");
            mtllib.AppendLine();

            mtllib.AppendLine("newmtl midblue");
            mtllib.AppendLine("Ns 30");
            mtllib.AppendLine("Ka 0.3 0.3 0.7");
            mtllib.AppendLine("Kd 0.3 0.3 0.7");
            mtllib.AppendLine("Ks 0.3 0.3 0.7");
            mtllib.AppendLine();

            return mtllib.ToString();
        }                
    }
}
