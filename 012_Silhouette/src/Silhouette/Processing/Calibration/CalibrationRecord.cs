using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Galtetec.Geometry;
using Silhouette.Common.Util;

namespace Silhouette.Processing.Calibration
{
    // Associations with images made at the time of calibration
    [XmlInclude(typeof(CalibrationRecord_Star))]
    [XmlInclude(typeof(CalibrationRecord_3Laser))]
    public abstract class CalibrationRecord
    {
        

        /// <summary>
        /// By what percentage did the left led powered get modified to make the image brights
        /// </summary>
        public double LeftLEDStrength { get; set; }
        /// <summary>
        /// By what percentage did the right led powered get modified to make the image brigth
        /// </summary>
        public double RightLEDStrength { get; set; }
        /// <summary>
        /// is there anything wrong with the leds? 
        /// </summary>
        public string LEDRatioMessage { get; set; }

        /// <summary>
        /// Subclasses supply the forward mapping from 3D point to image, and LensInverse its
        /// reverse.
        /// </summary>
        public abstract vector LensMapping(vector xyz);

        public abstract vector LensInverse(vector uv);

        public DateTime CreationDate { get; set; }
        public Guid Guid { get; set; }

        public string SerialNumber { get; set; }

        public int ModelNumber { get; set; }
        public int RevisionNumber { get; set; }

        /// <summary>
        /// This records whether the .ccal had been upgraded from the old .cal format,
        /// so that we know we are now working with the latest .ccal.
        /// </summary>
        public bool Updated { get; set; }

        public virtual vector LensCentre
        {
            get { return new vector(0.5, 0.5); }
        }

        /// <summary>
        /// Skew the camera when measuring u and x to get skew of x and y respectively
        /// </summary>
        public virtual double LensSkew { get; set; }

        private int calibrationTargetVersion = 1;
        /// <summary>
        /// Defaults to 1, so records that omit this element still read as version 1.
        /// </summary>
        public int CalibrationTargetVersion
        {
            get { return calibrationTargetVersion; }
            set { calibrationTargetVersion = value; }
        }

        public CalibrationRecord()
        {
            // A new record is stamped with the local time and a sequential Guid. The full
            // constructor overwrites both.
            CreationDate = DateTime.Now;
            Guid = GuidSequential.NewGuid();
        }

        public CalibrationRecord(string serialNumber, int modelNumber, int revisionNumber)
            : this()
        {
            ModelNumber = modelNumber;
            RevisionNumber = revisionNumber;
            SerialNumber = serialNumber;
        }

        public CalibrationRecord(string serialNumber, int modelNumber, int revisionNumber, DateTime creationDate, Guid id, bool upgradedFromOldCalibrationFormat)
            : this()
        {
            ModelNumber = modelNumber;
            RevisionNumber = revisionNumber;
            SerialNumber = serialNumber;
            CreationDate = creationDate;
            Guid = id;
            Updated = upgradedFromOldCalibrationFormat;
        }

        public string SerializeToString()
        {
            var ret = Serialize();
            return Encoding.UTF8.GetString(ret, 0, ret.Length);
        }

        public byte[] Serialize()
        {
            // Uses the base type so the XmlInclude attributes let subclasses round trip by type.
            var r = new XmlSerializer(typeof(CalibrationRecord));

            using (var stream = new MemoryStream())
            {
                // Written without a byte order mark, so the string made from these bytes has no
                // leading BOM character.
                var utf8NoBOM = new UTF8Encoding(false); // OMIT BOM!
                using (TextWriter writer = new StreamWriter(stream, utf8NoBOM))
                {
                    r.Serialize(writer, this);
                }
                return stream.ToArray();
            }
        }

        public void Save(string filename)
        {
            var bytes = SerializeToString();
            // StreamWriter's default encoding is UTF-8 without a BOM, which matches Serialize.
            using (TextWriter writer = new StreamWriter(filename))
            {
                writer.Write(bytes);
            }
        }

        public static CalibrationRecord Deserialize(string XmlString)
        {
            CalibrationRecord answer;

            var r = new XmlSerializer(typeof(CalibrationRecord));
            using (var rd = new StringReader(XmlString))
            {
                try
                {
                    // Malformed XML or an unknown type gives null rather than an exception.
                    answer = (CalibrationRecord)r.Deserialize(rd);
                    if (answer != null)
                        answer.InitialiseDeserialisedObject();
                    rd.Close();
                }
                catch (System.Xml.XmlException)
                {
                    answer = null;
                }
                catch (InvalidOperationException)
                {
                    answer = null;
                }
            }
            return answer;
        }

        public static CalibrationRecord Load(string filename)
        {
            using (TextReader reader = new StreamReader(filename))
            {
                CalibrationRecord ret = Deserialize(reader.ReadToEnd());
                // Deserialize has already initialised the record, so InitialiseDeserialisedObject
                // runs twice on this path. Overrides must tolerate that.
                if (ret != null)
                    ret.InitialiseDeserialisedObject();
                return ret;
            }
        }

        public static CalibrationRecord LoadXml(string xml)
        {
            using (TextReader reader = new StringReader(xml))
            {
                CalibrationRecord ret = Deserialize(reader.ReadToEnd());
                if (ret != null)
                    ret.InitialiseDeserialisedObject();
                return ret;
            }
        }

        /// <summary>
        /// A hook for subclasses to rebuild derived state after XML loading.
        /// </summary>
        protected virtual void InitialiseDeserialisedObject()
        {
        }


    }
}
