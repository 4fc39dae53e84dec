/*
 * List of note fields with its own XML form. Each field becomes an element named after its
 * variable, with id, key, type and other metadata as attributes and the value in a Value child.
 * WriteXml writes the full form, including lookup values as Item elements and UnitId and Lookups
 * when present. ReadXml reads back only the variable, attributeTypeId, attributeTypeKey and value,
 * turning Item lists into a JSON string. WriteXml writes only the children, while ReadXml consumes
 * the enclosing element as well.
 */
using Newtonsoft.Json;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Silhouette.Api.Integration
{
    public class NoteFieldCollection : List<NoteField>, IXmlSerializable
    {
        #region Constants

        /// <summary>
        /// Attribute and element names shared by ReadXml and WriteXml; reading relies on them
        /// matching what was written.
        /// </summary>
        private const string AttributeName = "name";
        private const string AttributeAttributeTypeId = "attributeTypeId";
        private const string AttributeAttributeTypeKey = "attributeTypeKey";
        private const string AttributeAttributeType = "type";
        private const string ValueElementName = "Value";
        private const string LookupsElementName = "Lookups";
        private const string LookupElementName = "Lookup";
        private const string ItemElementName = "Item";  

        #endregion

        #region IXmlSerializable

        /// <summary>
        /// No schema is supplied; returning null is what IXmlSerializable expects here.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Interface method")]
        public void ReadXml(XmlReader reader)
        {
            // A self-closing wrapper element is consumed and adds no fields.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            // Steps past the wrapper's start tag; the loop then reads one child element per note
            // field until it reaches the wrapper's end tag.
            reader.ReadStartElement();
            while (reader.NodeType == XmlNodeType.Element)
            {
                var noteField = new NoteField();
                // The note is added before its attributes are checked, so a throw below leaves a
                // partly filled entry in the collection.
                Add(noteField);

                // Reverses the name encoding done by WriteXml, for example turning
                // Wound_x0020_Size back into Wound Size.
                noteField.Variable = XmlConvert.DecodeName(reader.Name);
                var attributeTypeIdValue = reader.GetAttribute(AttributeAttributeTypeId);

                // A missing or empty attributeTypeId or attributeTypeKey throws
                // ApplicationException; a present but malformed one makes XmlConvert.ToGuid throw
                // FormatException.
                if (string.IsNullOrEmpty(attributeTypeIdValue))
                {
                    throw new ApplicationException("No valid AttributeTypeId for element '" + noteField.Variable + "'");
                }

                noteField.AttributeTypeId = XmlConvert.ToGuid(attributeTypeIdValue);


                var attributeTypeKeyValue = reader.GetAttribute(AttributeAttributeTypeKey);

                if (string.IsNullOrEmpty(attributeTypeKeyValue))
                {
                    throw new ApplicationException("No valid AttributeTypeKey for element '" + noteField.Variable + "'");
                }

                noteField.AttributeTypeKey = XmlConvert.ToGuid(attributeTypeKeyValue);

                // The type attribute decides whether the Value element holds Item children or
                // plain text.
                var typeName = reader.GetAttribute(AttributeAttributeType);

                // A self-closing field element has no Value, so the note keeps a null Value.
                if (reader.IsEmptyElement)
                {
                    reader.ReadStartElement();
                }
                else
                {
                    if (reader.ReadToDescendant(ValueElementName))
                    {
                        // The comparison is against the enum name, so the type attribute must read
                        // exactly Lookup.
                        if (typeName == AttributeTypeDataType.Lookup.ToString())
                        {
                            // Readn is used because of the string format "Lookup": {"Item: [{ attribute :... value,...}]}
                            var hasItems = reader.ReadToDescendant(ItemElementName);
                            // Each Item's Code and Description attributes become one LookupItem;
                            // any other attributes are ignored.
                            var attributeLookup = new List<LookupItem>();

                            do
                            {
                                if (hasItems && reader.NodeType == XmlNodeType.Element)
                                {
                                    var item = new LookupItem();
                                    while (reader.MoveToNextAttribute())
                                    {
                                        if (reader.Name == "Code")
                                        {
                                            item.Code = reader.Value;
                                        }
                                        if (reader.Name == "Description")
                                        {
                                            item.Description = reader.Value;
                                        }
                                    }
                                    attributeLookup.Add(item);
                                }
                            } while (reader.Read() && reader.Name == ItemElementName);
                            // After the items the reader is on the Value end tag, which is consumed here.
                            if (hasItems)
                            {
                                reader.ReadEndElement();
                            }
                            //We set the value as string because of CreateLookupEntity is already prepared to read in the correct way.
                            //That is where the NoteFieldCollection is convert it into objects.
                            noteField.Value = JsonConvert.SerializeObject(attributeLookup);
                        }
                        else
                        {
                            // Reads the Value text and moves past its end tag, leaving the reader
                            // on the next sibling.
                            noteField.Value = reader.ReadElementContentAsString(ValueElementName, string.Empty);
                        }
                    }
                    // UnitId and Lookups are output only: they are skipped on read.
                    if (reader.Name == "UnitId")
                    {
                        // Skip consumes the UnitId element and its content in one step.
                        reader.Skip();
                    }
                    // Read steps over Lookups, each Lookup and the Lookups end tag, since all of
                    // them carry these names.
                    while (reader.Name == LookupsElementName || reader.Name == LookupElementName)
                    {
                        reader.Read();
                    }
                    // Closes the field element so the loop resumes at the next field or at the
                    // wrapper's end tag.
                    reader.ReadEndElement();
                }
            }

            // Consumes the wrapper's end tag, leaving the reader positioned after the collection
            // as XmlSerializer expects.
            reader.ReadEndElement();
        }
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Interface method")]
        public void WriteXml(XmlWriter writer)
        {
            // Writes one element per note in list order; the caller writes the surrounding
            // element.
            foreach (var noteField in this)
            {
                // A field without a variable name has no element name, so serialisation stops with
                // an exception.
                if (string.IsNullOrEmpty(noteField.Variable))
                {
                    throw new InvalidOperationException("Cannot serialise a note that doesn't have a variable name");
                }

                // Spaces at the ends are trimmed and characters not valid in names are escaped;
                // for example, Wound Size becomes Wound_x0020_Size.
                writer.WriteStartElement(XmlConvert.EncodeLocalName(noteField.Variable.Trim()));
                writer.WriteAttributeString(AttributeName, noteField.Name);
                // XmlConvert writes the booleans as true or false.
                writer.WriteAttributeString("required", XmlConvert.ToString(noteField.IsRequired));
                writer.WriteAttributeString("identifier", XmlConvert.ToString(noteField.IsIdentifier));
                writer.WriteAttributeString(AttributeAttributeType, noteField.Type.ToString());
                writer.WriteAttributeString(AttributeAttributeTypeId, XmlConvert.ToString(noteField.AttributeTypeId));
                writer.WriteAttributeString(AttributeAttributeTypeKey, XmlConvert.ToString(noteField.AttributeTypeKey));
                // The length bounds are written only when they are set.
                if (noteField.MinLength.HasValue)
                {
                    writer.WriteAttributeString("minLength", XmlConvert.ToString(noteField.MinLength.Value));
                }
                if (noteField.MaxLength.HasValue)
                {
                    writer.WriteAttributeString("maxLength", XmlConvert.ToString(noteField.MaxLength.Value));
                }

                // A lookup value is parsed from its stored form and written as Item elements. An
                // empty lookup value falls to the plain branch and gives an empty Value element.
                if (noteField.Type == AttributeTypeDataType.Lookup && !string.IsNullOrEmpty(noteField.Value))
                {
                    var values = LookupNoteValue.FromDatabaseValue(noteField.Value);

                    writer.WriteStartElement(ValueElementName);
                    foreach (var item in values)
                    {
                        writer.WriteStartElement(ItemElementName);
                        // Code is always written; Description is written only when it is not
                        // empty.
                        writer.WriteAttributeString("Code", item.Code);
                        if (!string.IsNullOrEmpty(item.Description))
                        {
                            writer.WriteAttributeString("Description", item.Description);
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteElementString(ValueElementName, noteField.Value);
                }

                // UnitId is written only when it has a value.
                if (noteField.UnitId.HasValue)
                {
                    writer.WriteElementString("UnitId", noteField.UnitId.ToString());
                }

                // Lookup options are written only when the list is non-null and non-empty, and
                // each option's code is omitted when empty.
                if (noteField.Lookups?.Any() == true)
                {
                    writer.WriteStartElement(LookupsElementName);

                    foreach (var noteFieldLookup in noteField.Lookups)
                    {
                        writer.WriteStartElement(LookupElementName);
                        writer.WriteAttributeString("text", noteFieldLookup.Text);
                        if (!string.IsNullOrEmpty(noteFieldLookup.Code))
                        {
                            writer.WriteAttributeString("code", noteFieldLookup.Code);
                        }

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                // Closes the field element opened at the start of this iteration.
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
