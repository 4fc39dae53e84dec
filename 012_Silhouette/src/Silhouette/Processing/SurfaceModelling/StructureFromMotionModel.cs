/*
 * Parses three COLMAP-style text exports (cameras, images and 3D points) into private lists, once,
 * in the constructor. After that, the lists are only read. Camera parameters for an image are
 * built by finding the image by ID or name and joining it to its camera by camera ID. Pointcloud
 * pairs each parsed 3D point with its error value and passes the set on to the Pointcloud
 * constructor.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using Galtetec.Geometry;
using System.Reflection.Emit;

namespace Silhouette.Processing.SurfaceModelling
{
    public class StructureFromMotionModel
    {
        public StructureFromMotionModel(string ColmapCameras, string ColmapImages, string ColmapPoints3D)
        {
            // Parsing happens here, so a null input or a malformed number throws from the
            // constructor and no half-built model is returned.
            ParseColmap(ColmapCameras, ColmapImages, ColmapPoints3D);
        }

        /// <summary>
        /// Filled only by ParseColmap, in file order, with one entry per accepted line.
        /// </summary>
        private List<CameraSFM> cameraData;
        private List<ImageSFM> imageData;
        private List<Point3dSFM> point3dData;

        /// <summary>
        /// The -1 and empty-array fallbacks apply only while a list is null.
        /// </summary>
        public int CameraCount => cameraData?.Count ?? -1;
        public int[] CameraIDs => cameraData?.Select(i => i.ID).ToArray() ?? new int[0];
        public int ImageCount => imageData?.Count ?? -1;
        public int[] ImageIDs => imageData?.Select(i => i.ID).ToArray() ?? new int[0];
        public int Point3DCount => point3dData?.Count ?? -1;

        public Silhouette.Processing.Camera.CameraParameters CameraParametersAtPosition(int index)
        {
            // Find returns the first image with this ID, so with duplicate IDs the earliest line
            // wins. A missing ID gives null rather than an exception.
            ImageSFM im = imageData.Find((i) => i.ID == index);
            if (im == null)
                return null;
            return GenerateCameraParameters(im);
        }
        public Silhouette.Processing.Camera.CameraParameters CameraParametersAtPosition(string imageName)
        {
            // Name matching is exact and case-sensitive, since it uses string equality on the name
            // token as read.
            ImageSFM im = imageData.Find((i) => i.ImageName == imageName);
            if (im == null)
                return null;
            return GenerateCameraParameters(im);
        }

        private Silhouette.Processing.Camera.CameraParameters GenerateCameraParameters(ImageSFM im)
        {
            // The image's CameraID must match a parsed camera. The single FxFy value is passed as
            // both focal-length arguments.
            CameraSFM c = cameraData.Find((i) => i.ID == im.CameraID);
            Silhouette.Processing.Camera.CameraParameters camera = new Camera.CameraParameters(c.Width, c.Height, c.FxFy, c.FxFy, c.Cx, c.Cy, c.Model, c.Distortion);
            // The pose is copied as read from the images text, with no conversion between
            // coordinate frames here.
            camera.Translation = im.Position;
            camera.SetRotation(im.Orientation);
            return camera;
        }

        /// <summary>
        /// The camera and the frame flag are only forwarded. Each point's XYZ is copied into a new
        /// vector, paired with its Error.
        /// </summary>
        public Pointcloud Pointcloud(Silhouette.Processing.Camera.CameraParameters camera = null, bool colmapToSilhouetteCoordinateFrame = false)
        {
            List<(vector, double)> inputPointcloud = new List<(vector, double)>();
            foreach(Point3dSFM p in point3dData)
            {
                inputPointcloud.Add((new vector(p.XYZ.x, p.XYZ.y, p.XYZ.z), p.Error));
            }
            return new Pointcloud(inputPointcloud, camera, colmapToSilhouetteCoordinateFrame);
        }

        private void ParseColmap(string ColmapCameras, string ColmapImages, string ColmapPoints3D)
        {
            // If any of the three inputs is null, this throws an ArgumentNullException that
            // carries no parameter name.
            if (ColmapCameras == null ||
                ColmapImages == null ||
                ColmapPoints3D == null)
            {
                throw new ArgumentNullException();
            }
            cameraData = new List<CameraSFM>();
            imageData = new List<ImageSFM>();
            point3dData = new List<Point3dSFM>();

            using (StringReader sr = new StringReader(ColmapCameras))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines starting with # are headers. Lines with fewer than 8 space-separated
                    // tokens, including blank lines, are skipped.
                    if (line.StartsWith("#"))
                        continue;
                    string[] data = line.Split(' ');
                    if (data.Length < 8)
                        continue;

                    double[] distortion;

                    // Calculate the number of distortion params
                    int distortionLength = data.Length - 7;
                    distortion = new double[distortionLength];

                    // Copy the distortion params from data
                    for (int i = 0; i < data.Length - 7; i++)
                    {
                        distortion[i] = Convert.ToDouble(data[i + 7], CultureInfo.InvariantCulture);
                    }

                    var camera = new CameraSFM
                    {
                        ID = Convert.ToInt32(data[0]),
                        Model = data[1],
                        Width = Convert.ToInt32(data[2]),
                        Height = Convert.ToInt32(data[3]),
                        FxFy = Convert.ToDouble(data[4], CultureInfo.InvariantCulture),
                        Cx = Convert.ToDouble(data[5], CultureInfo.InvariantCulture),
                        Cy = Convert.ToDouble(data[6], CultureInfo.InvariantCulture),
                        Distortion = distortion,
                    };
                    cameraData.Add(camera);

                }
            }

            using (StringReader sr = new StringReader(ColmapImages))
            {
                string line;
                // Image records take two lines: a pose line and a line of 2D points. The flag
                // alternates between them, and # lines don't flip it.
                bool isImageLine = true;
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.StartsWith("#"))
                        continue;
                    if (isImageLine)
                    {
                        string[] data = line.Split(' ');
                        // A pose line needs exactly 10 tokens: ID, four quaternion values, three
                        // translation values, camera ID and name. A name containing a space splits
                        // into extra tokens, so that image is dropped. The flag still flips, so
                        // the line after it is consumed as its points line.
                        if (data.Length != 10)
                        {
                            isImageLine = !isImageLine;
                            continue;
                        }

                        var img = new ImageSFM
                        {
                            ID = Convert.ToInt32(data[0]),
                            Orientation = new quaternion(
                                Convert.ToDouble(data[1], CultureInfo.InvariantCulture),
                                Convert.ToDouble(data[2], CultureInfo.InvariantCulture),
                                Convert.ToDouble(data[3], CultureInfo.InvariantCulture),
                                Convert.ToDouble(data[4], CultureInfo.InvariantCulture)),
                            Position = new vector(
                                Convert.ToDouble(data[5], CultureInfo.InvariantCulture),
                                Convert.ToDouble(data[6], CultureInfo.InvariantCulture),
                                Convert.ToDouble(data[7], CultureInfo.InvariantCulture)),
                            CameraID = Convert.ToInt32(data[8]),
                            ImageName = data[9],
                        };
                        imageData.Add(img);
                    }
                    isImageLine = !isImageLine;
                }
            }

            using (StringReader sr = new StringReader(ColmapPoints3D))
            {
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    // A point line holds ID, X Y Z, R G B and error, followed by pairs of image ID
                    // and 2D point index.
                    if (line.StartsWith("#"))
                        continue;
                    string[] data = line.Split(' ');
                    if (data.Length < 8)
                        continue;
                    Point3dSFM point3D = new Point3dSFM
                    {
                        ID = Convert.ToInt32(data[0]),
                        XYZ = new vector(
                            Convert.ToDouble(data[1], CultureInfo.InvariantCulture), 
                            Convert.ToDouble(data[2], CultureInfo.InvariantCulture), 
                            Convert.ToDouble(data[3], CultureInfo.InvariantCulture)),
                        RGB = new vector(
                            Convert.ToInt32(data[4]),
                            Convert.ToInt32(data[5]),
                            Convert.ToInt32(data[6]))
                        ,
                        Error = Convert.ToDouble(data[7], CultureInfo.InvariantCulture)
                    };
                    // Integer division drops an unpaired trailing token. For example, 14 tokens
                    // give (14 - 8) / 2 = 3 track pairs, and 15 tokens also give 3.
                    int trackElements = (data.Length - 8) / 2;
                    point3D.Track = new Tuple<int, int>[trackElements];
                    for (int i = 0; i < trackElements; ++i)
                    {
                        point3D.Track[i] = new Tuple<int, int>(
                            Convert.ToInt32(data[i * 2 + 8]),
                            Convert.ToInt32(data[i * 2 + 9]));
                    }

                    point3dData.Add(point3D);

                }
            }

        }
        /// <summary>
        /// Holds one accepted cameras line. Distortion holds every parameter after Cy, however many
        /// the model has.
        /// </summary>
        class CameraSFM
        {
            public int ID { get; set; }
            public string Model { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public double FxFy { get; set; }
            public double Cx { get; set; }
            public double Cy { get; set; }
            public double[] Distortion { get; set; }
        }
        /// <summary>
        /// Holds the pose line of one image. Its points line is not stored.
        /// </summary>
        class ImageSFM
        {
            public int ID { get; set; }
            public quaternion Orientation { get; set; }
            public vector Position { get; set; }
            public int CameraID { get; set; }
            public string ImageName { get; set; }
        }
        /// <summary>
        /// RGB holds the integer colour tokens as vector components. Each Track entry pairs an
        /// image ID with a 2D point index.
        /// </summary>
        class Point3dSFM
        {
            public int ID { get; set; }
            public vector XYZ { get; set; }
            public vector RGB { get; set; }
            public double Error { get; set; }
            public Tuple<int, int>[] Track { get; set; }
        }

    }
    



}
