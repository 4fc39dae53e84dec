using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Silhouette.DataAccess.Infrastructure
{
    /// <summary>
    /// Extensions for serialisation strings for "xmlProps" columns
    /// </summary>
    public static class XmlSerializationExtensions
    {
        /// <summary>
        /// Serialises the object to an XML string, for storage in "xmlProps" columns
        /// </summary>
        /// <typeparam name="T">Any serialisable class</typeparam>
        /// <param name="obj"><see cref="T"/> (e.g. the xmlProps DataTypes class instance to serialise)</param>
        /// <returns>Serialised <paramref name="obj"/> as a string</returns>
        public static string SerializeToXml<T>(this T obj)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var textWriter = new StringWriter())
            {
                // The StringWriter produces UTF-16 text, so the XML declaration names utf-16.
                xmlSerializer.Serialize(textWriter, obj);
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Deserializes an XML string to a <see cref="T"/> object, read from an "xmlProps" column
        /// </summary>
        /// <typeparam name="T">Any serialisable class</typeparam>
        /// <param name="xmlString">Serialised string for a <see cref="T"/> object</param>
        /// <returns>De-serialised object of type <typeparamref name="T"/></returns>
        public static T DeserializeFromXml<T>(this string xmlString){
            // Reading through an XmlReader lets CanDeserialize check the root element before
            // deserialising.
            var serializer = new XmlSerializer(typeof(T));
            using (var textReader = new StringReader(xmlString))
            using (var xmlReader = XmlReader.Create(textReader))
            {
                if (serializer.CanDeserialize(xmlReader) == false)
                    throw new InvalidOperationException($"Input string does not represent a {nameof(T)} object.");
                return (T) serializer.Deserialize(xmlReader);
            }
        }
    }
}
