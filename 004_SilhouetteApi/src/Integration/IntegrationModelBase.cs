/*
 * Gives integration models XML round-tripping through XmlSerializer. Serialize writes the instance
 * as indented XML text, and TryDeserialize parses text into T. A failed parse becomes a logged
 * BadRequest result instead of a thrown exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Integration
{
    public class IntegrationModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IntegrationModelBase));

        /// <summary>
        /// T chooses the serializer, which must be able to describe this instance's runtime type.
        /// The text is taken from the StringWriter after serialization completes.
        /// </summary>
        public string Serialize<T>()
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var strwriter = new StringWriter())
            using (var xmlwriter = new XmlTextWriter(strwriter) {Formatting = Formatting.Indented})
            {
                serializer.Serialize(xmlwriter, this);
                return strwriter.ToString();
            }
        }

        public static IOperationResult<T> TryDeserialize<T>(string xml)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var reader = new StringReader(xml))
                {
                    var message = (T)serializer.Deserialize(reader);
                    return OperationResult<T>.Ok(message);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to deserialize the XML into an {typeof(T).Name}", ex);

                return OperationResult<T>.Error(OperationStatus.BadRequest, $"The provided XML is invalid and cannot be deserialized into an {typeof(T).Name}. Please check the message body being sent to SilhouetteCentral.");
            }
        }
    }
}
