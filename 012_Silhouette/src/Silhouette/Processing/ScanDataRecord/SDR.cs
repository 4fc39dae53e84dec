using System;
using System.Drawing;
using System.IO;
using Silhouette.Common.Util;
using Galtetec.Compression.SdrZip;
using System.Xml.Serialization;

namespace Silhouette.Processing.ScanDataRecord
{
    [XmlInclude(typeof(SDR_RawTexture))]
    [XmlInclude(typeof(SDR_CalibrationAllStar))]
    [XmlInclude(typeof(SDR_CompositeAllStar))]
    [XmlInclude(typeof(SDR_AllStar))]
    [XmlInclude(typeof(SDR_Star))]
    public abstract class SDR : IScanDataRecord, IDisposable
    {
        #region fields

        protected DateTime creationDate;
        protected string createdBySoftwareVersion;
        protected string lastModifiedBySoftwareVersion;
        public string StackTrace;

        #endregion field


        // To be created by sybclasses
        #region abstract properties
        public abstract string DeviceId { get; }
        public abstract Size Resolution { get; }
        #endregion

        #region abstract methods

        protected abstract void ToStream(ZipFile zip); // Data section
		
        protected abstract void FromStream(ZipFile zip); // Data section
        
        public abstract Bitmap DrawImage(SdrDrawOption drawOption);
        #endregion

        // Metadata section
        public Guid Guid { get; set; }

        public string Filename => string.Format("{0}.sdr", Guid);

        public DateTime CreationDate
        {
            get { return creationDate; }
            set { creationDate = value; IsModified = true; }
        }

        public string CreatedBySoftwareVersion
        {
            get { return createdBySoftwareVersion; }
            set { createdBySoftwareVersion = value; IsModified = true; }
        }

        public string LastModifiedBySoftwareVersion
        {
            get { return lastModifiedBySoftwareVersion; }
            set { lastModifiedBySoftwareVersion = value; IsModified = true; }
        }

        /// <summary>
        /// Id is get-only, so XmlSerializer neither writes nor restores it. Only Guid is read back
        /// from metadata.xml.
        /// </summary>
        public Guid Id => Guid;

        public bool CanBeMeasured => true;

        public class Factory
        {
            public static SDR FromStream(string filename)
            {
                return SDR.FromStream(filename);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Not marked XmlIgnore, so the version is saved in metadata.xml.
        /// </summary>
        public SDRVersion Version { get; set; } = SDRVersion.V1;

        protected virtual void Dispose(bool disposing)
        {
            // Base class does not need to do any disposing, and doesn't implement a finalizer
        }

        private bool isDirty = false;

        [XmlIgnore]
        public virtual bool IsModified
        {
            get { return isDirty; }
            set { isDirty = value; }
        }

        internal SDR() : this(GuidSequential.NewGuid())
        { }
        
        internal SDR(Guid guid)
        {
            // This goes through the setter, so a newly constructed record starts with IsModified
            // true.
            CreationDate = DateTime.Now;
            Guid = guid;
        }

        #region static
        #region save / restore SDR from zip stream

        /// <summary>SDR data stream write</summary>
        /// <param name="filename">SDR filename to save</param>
        public void ToStream(string filename)
        {
            if (filename == null)
            {
                throw new ArgumentNullException(nameof(filename));
            }
            string folder = Path.GetDirectoryName(filename);
            // A bare filename has an empty folder and is written to the current directory.
            if(!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // FileMode.Create truncates an existing file with the same name.
            using (Stream output = new FileStream(filename, FileMode.Create))
            {
                ToStream(output);
            }
        }

        /// <summary>SDR data stream write</summary>
        /// <param name="outputStream">a stream to write SDR</param>
        public void ToStream(Stream outputStream)
        {
            // The version is written to the field directly, bypassing the setter. IsModified is
            // cleared at the end of a successful save anyway.
            lastModifiedBySoftwareVersion = "10.2.112.0";
            // The creating version is recorded only on the first save and is kept on later saves.
            if (createdBySoftwareVersion == null)
                createdBySoftwareVersion = lastModifiedBySoftwareVersion;

            // We only use 4 bits for compression method to encode e.g. the tolerance, so we block it with ForceNoCompression
            // Note that metadata.xml is small enough that it is not worth compressing (in fact, it would be larger compressed than saved lossless)
            using (var zip = new ZipFile {ForceNoCompression = true})
            {
                // Metadata is added before the data section, and both are written in a single Save
                // call.
                zip.AddFileStream<SDR>("metadata.xml", "", this);
                ToStream(zip);  // Data Section
                zip.Save(outputStream);
            }

            // The flag is cleared only after Save returns. If the save throws, the record stays
            // marked as modified.
            IsModified = false;
        }
        #endregion zip stream save / restore SDR

        /// <summary>SDR creation from a file stream</summary>
        /// <param name="filename">SDR filename</param>
        public static SDR FromStream(string filename)
        {
            using (Stream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return FromStream(fileStream);
            }
        }

        /// <summary>SDR creation from a file stream</summary>
        /// <param name="stream">a stream to read SDR</param>
        public static SDR FromStream(Stream stream)
        {
            using (var zip = ZipFile.Read(stream))
            {
                // Deserializing calls the property setters, which set IsModified. The flag is
                // cleared before the data section loads so that a freshly read record starts
                // unmodified.
                SDR sdr = zip.Extract<SDR>("metadata.xml");
                sdr.IsModified = false;
                // The zip is disposed when this method returns, so subclasses must fully extract
                // their data entries here.
                sdr.FromStream(zip);
                return sdr;
            }
        }
        #endregion static
    }
}
