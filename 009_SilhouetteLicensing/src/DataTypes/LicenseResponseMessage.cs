using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Silhouette.Licensing.DataTypes
{
    // It would be great if linq-to-xml supported datetime with timezone so we don't have to do the crap below.

    /// <summary>
    /// The response message to a license request, sent from the 
    /// license generation service to the application wishing
    /// to update itself.
    /// </summary>
    [XmlRoot("LR")]
    [Serializable]
    public class LicenseResponseMessage
    {
        /// <summary>
        /// XmlSerializer calls this constructor and then sets only the elements present, so missing
        /// elements read as empty strings and error code 0.
        /// </summary>
        public LicenseResponseMessage()
        {
            LicenseFileName = string.Empty;
            LicenseUrl = string.Empty;
            ErrorCode = 0;
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// LicenseUrl and LicenseFileName stay null here.
        /// </summary>
        public LicenseResponseMessage(LicenseRequestErrorCode errorCode, string errorMessage)
        {
            ErrorCode = (int)errorCode;
            ErrorMessage = errorMessage;
        }

        [XmlElement("lf")]
        public string LicenseFileName { get; set; }

        [XmlElement("du")]
        public string LicenseUrl { get; set; }

        /// <summary>
        /// Carries a LicenseRequestErrorCode as an int; 0 is Ok.
        /// </summary>
        [XmlElement("ec")]
        public int ErrorCode { get; set; }

        [XmlElement("em")]
        public string ErrorMessage { get; set; }
        
        public static LicenseResponseMessage Deserialise(string xml)
        {
            var serializer = new XmlSerializer(typeof(LicenseResponseMessage));
            var reader = new StringReader(xml);

            // Malformed XML throws InvalidOperationException, which ServiceCallback swallows.
            return (LicenseResponseMessage)serializer.Deserialize(reader);
        }

        public string Serialise()
        {
            var serializer = new XmlSerializer(typeof(LicenseResponseMessage));
            var builder = new StringBuilder();
            var writer = new StringWriter(builder);
            
            serializer.Serialize(writer, this);

            return builder.ToString();
        }
    }
}
