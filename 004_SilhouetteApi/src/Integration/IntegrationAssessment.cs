/*
 * Holds one assessment record with its wound state, linked orders, measurements and notes, and
 * converts it to and from XML by hand through IXmlSerializable. WriteXml writes a fixed sequence
 * of scalar elements and then optional LinkedOrders, WoundState, Measurements and Notes sections.
 * ReadXml walks the same sequence through the private Read helpers, and each helper checks the
 * current element name before it consumes its section. ReadElementContentAsString is given the
 * expected name, so the order written must match the order read, and adding or moving a field
 * needs matching changes on both sides.
 */
using Silhouette.DataAccess.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using NodaTime.Text;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Inherits Serialize and TryDeserialize from IntegrationModelBase, so XmlSerializer calls the
    /// ReadXml and WriteXml below instead of mapping the properties itself.
    /// </summary>
    public class IntegrationAssessment : IntegrationModelBase, IXmlSerializable
    {
        /// <summary>
        /// Name of each entry under LinkedOrders; WriteOrders and ReadLinkedOrders both use it, so
        /// the two sides agree.
        /// </summary>
        private const string OrderElementName = "Order";

        public DateTime MessageDateTime { get; set; }
        
        /// <summary>
        /// If the assessment was not created via Silhouette this should be <see cref="Guid.Empty"/>
        /// </summary>
        public Guid Id { get; set; }

        public Guid? WoundId { get; set; }

        public Guid PatientId { get; set; }

        public Guid AssessmentTypeId { get; set; }

        public int DefinitionVersion { get; set; }

        public string AssessmentTypeName { get; set; }
        
        public Guid? CreatedInUnitId { get; set; }

        public NodaTime.OffsetDateTime Date { get; set; }
        
        public string TimeZoneId { get; set; } = string.Empty;

        public LinkedOrder[] LinkedOrders { get; set; }
        
        public WoundState WoundState { get; set; }

        public Measurement[] Measurements { get; set; }
        
        private NoteFieldCollection notes = new NoteFieldCollection();

        /// <inheritdoc />
        public NoteFieldCollection Notes
        {
            get => notes;
            // Assigning null stores an empty collection instead, so Notes is never null when it is
            // read or written through this property.
            set => notes = value ?? new NoteFieldCollection();
        }

        /// <summary>
        /// Returning null tells XmlSerializer that no schema is supplied for this type.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Check if this is an empty element because senders may omit some elements and the reads below assume content is present
            if (reader.IsEmptyElement)
            {
                // Read moves past the self-closing element, and every property keeps its default:
                // empty Guids and null arrays.
                reader.Read();
                return;
            }

            // The helpers must run in this order because each starts where the previous one
            // stopped. The optional sections are detected only by the name of the current element,
            // and the closing ReadEndElement succeeds only if every child has been consumed.
            reader.ReadStartElement();
            ReadAssessmentAttributes(reader);
            ReadLinkedOrders(reader);
            ReadWoundState(reader);
            ReadMeasurements(reader);
            Notes.ReadXml(reader);
            reader.ReadEndElement();
        }

        private void ReadMeasurements(XmlReader reader)
        {
            // When the section is absent, Measurements keeps its current value, which is null on a
            // new instance. WriteXml omits the section for an empty array, so an empty array reads
            // back as null.
            if (reader.Name != "Measurements")
            {
                return;
            }

            var measurements = new List<Measurement>();
            // The do-while needs at least one measurement child, and WriteMeasurements guarantees
            // one by skipping the section when there are none.
            reader.ReadStartElement();
            do
            {
                // The reader is on the next measurement element. Its name is the encoded
                // attribute variable.
                var name = XmlConvert.DecodeName(reader.Name);
                var attributeTypeId = reader.GetAttribute("attributeTypeId");
                var attributeTypeName = reader.GetAttribute("name");
                // The attributes are read before the reader moves, because GetAttribute reads the
                // current element. A missing or blank attributeTypeId gives Guid.Empty.
                var measurement = new Measurement
                {
                    AttributeTypeVariable = name,
                    AttributeTypeId = (string.IsNullOrWhiteSpace(attributeTypeId)) ? Guid.Empty : XmlConvert.ToGuid(attributeTypeId),
                    AttributeTypeName = attributeTypeName
                };
               
                // The reader is still on the measurement element's start tag, so ReadToDescendant
                // moves it into its first child, Area.
                if (reader.Name != "Area")
                {
                    reader.ReadToDescendant("Area");
                }
                    
                // The ten values are read in the order WriteMeasurements writes them: Area,
                // IslandArea, Perimeter, Ruler, Length, Width, MeanDepth, MaxDepth, Volume,
                // AreaReduction. Each call consumes one value element.
                measurement.Area = ReadMeasurementValue(reader);
                measurement.IslandArea = ReadMeasurementValue(reader);
                measurement.Perimeter = ReadMeasurementValue(reader);
                measurement.Ruler = ReadMeasurementValue(reader);
                measurement.Length = ReadMeasurementValue(reader);
                measurement.Width = ReadMeasurementValue(reader);
                measurement.MeanDepth = ReadMeasurementValue(reader);
                measurement.MaxDepth = ReadMeasurementValue(reader);
                measurement.Volume = ReadMeasurementValue(reader);
                measurement.AreaReduction = ReadMeasurementValue(reader);
                measurements.Add(measurement);
                // Closes the measurement element and leaves the reader on the next measurement or
                // on the Measurements end tag, which ends the loop.
                reader.ReadEndElement();
                
            }
            while (reader.Name != "Measurements");

            Measurements = measurements.ToArray();

            // Consumes the Measurements end tag that stopped the loop.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Reads one wrapper element, such as Area, whose children are DisplayValue, Value and Unit
        /// in that order. An empty child gives an empty string, not null.
        /// </summary>
        private MeasurementValue ReadMeasurementValue(XmlReader reader)
        {
            reader.ReadStartElement();
            var displayValue = reader.ReadElementContentAsString(nameof(MeasurementValue.DisplayValue), string.Empty);
            var value = reader.ReadElementContentAsString(nameof(MeasurementValue.Value), string.Empty);
            var unit = reader.ReadElementContentAsString(nameof(MeasurementValue.Unit), string.Empty);
            reader.ReadEndElement();

            return new MeasurementValue { DisplayValue = displayValue, Unit = unit, Value = value };
        }

        private void ReadWoundState(XmlReader reader)
        {
            // When the element is absent, WoundState keeps its current value.
            if (reader.Name != "WoundState") { return; }
            
            reader.ReadStartElement();
            var woundStateId = reader.ReadElementContentAsString(nameof(WoundState.Id), string.Empty);
            var date = reader.ReadElementContentAsString(nameof(WoundState.Date), string.Empty);
            var timezoneId = reader.ReadElementContentAsString(nameof(WoundState.TimeZoneId), string.Empty);
            // WriteWoundState writes Id, Date and TimeZoneId all empty when Id is Guid.Empty. Such
            // input reads back as Guid.Empty, an empty TimeZoneId and a Date left at its default.
            var woundState = new WoundState
            {
                Id = (string.IsNullOrWhiteSpace(woundStateId)) ? Guid.Empty : XmlConvert.ToGuid(woundStateId),
                TimeZoneId = timezoneId
            };

            WoundState = woundState;
            // Date is set only when the text parses with the general ISO pattern. Empty or
            // unparsable text leaves the default OffsetDateTime and raises no error.
            if (!string.IsNullOrEmpty(date) && OffsetDateTimePattern.GeneralIso.Parse(date).Success)
            {
                WoundState.Date = OffsetDateTimePattern.GeneralIso.Parse(date).Value;
            }

            // The wound state's own notes follow its three fields and are consumed before
            // WoundState is closed.
            WoundState.Notes.ReadXml(reader);
            reader.ReadEndElement();
        }

        private void ReadLinkedOrders(XmlReader reader)
        {
            if (reader.Name != "LinkedOrders")
            {
                return;
            }

            var linkedOrders = new List<LinkedOrder>();
            // ReadToDescendant leaves the reader on the first Order. When it returns false, the
            // reader is left on the closing LinkedOrders tag, or on the element itself if it is
            // empty, and the code below then consumes it.
            if (reader.ReadToDescendant(OrderElementName))
            {
                // Each pass consumes one Order and stops when the reader reaches anything else,
                // normally the LinkedOrders end tag.
                while (reader.Name == OrderElementName)
                {
                    reader.ReadStartElement();
                    var id = reader.ReadElementContentAsString(nameof(LinkedOrder.Id), string.Empty);
                    var orderId = reader.ReadElementContentAsString(nameof(LinkedOrder.OrderId), string.Empty);
                    var status = reader.ReadElementContentAsString(nameof(LinkedOrder.Status), string.Empty);
                        
                    // An Order whose Id text is blank, as WriteOrders writes for Guid.Empty,
                    // becomes Id Guid.Empty, OrderId null and Status NoStatus. Otherwise the
                    // Status text must be an OrderStatus name, or Enum.Parse throws.
                    linkedOrders.Add(new LinkedOrder
                    {
                        Id = (string.IsNullOrWhiteSpace(id)) ? Guid.Empty : XmlConvert.ToGuid(id),
                        OrderId = string.IsNullOrWhiteSpace(orderId) ? null : orderId,
                        Status = string.IsNullOrWhiteSpace(id) ? OrderStatus.NoStatus : (OrderStatus)Enum.Parse(typeof(OrderStatus), status)
                    });

                    reader.ReadEndElement();
                }
            }
            
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.ReadEndElement();
            }

            // A present but empty LinkedOrders gives an empty array, while an absent one leaves
            // the property unchanged.
            LinkedOrders = linkedOrders.ToArray();
        }

        /// <summary>
        /// Reads the nine scalar elements in the order WriteXml writes them.
        /// ReadElementContentAsString throws when the current element has a different name, so a
        /// sender may not omit any of them.
        /// </summary>
        private void ReadAssessmentAttributes(XmlReader reader)
        {
            var messageDateTime = reader.ReadElementContentAsString("MessageDateTime", string.Empty);
            // Empty text, which WriteXml writes when Id is Guid.Empty, gives default(DateTime).
            // Any other text goes through DateTime.Parse with the current culture.
            MessageDateTime = (string.IsNullOrWhiteSpace(messageDateTime)) ? default : DateTime.Parse(messageDateTime);
            var assessmentId = reader.ReadElementContentAsString(nameof(Id), string.Empty);
            Id = (string.IsNullOrWhiteSpace(assessmentId)) ? Guid.Empty : XmlConvert.ToGuid(assessmentId);
            var woundId = reader.ReadElementContentAsString(nameof(WoundId), string.Empty);
            // Blank text becomes null, which reverses the empty element written for a null
            // WoundId.
            WoundId = string.IsNullOrWhiteSpace(woundId) ? null : XmlConvert.ToGuid(woundId);
            var patientId = reader.ReadElementContentAsString(nameof(PatientId), string.Empty);
            PatientId = (string.IsNullOrWhiteSpace(patientId)) ? Guid.Empty : XmlConvert.ToGuid(patientId);
            var assessmentTypeId = reader.ReadElementContentAsString(nameof(AssessmentTypeId), string.Empty);
            AssessmentTypeId = (string.IsNullOrWhiteSpace(assessmentTypeId)) ? Guid.Empty : XmlConvert.ToGuid(assessmentTypeId);
            AssessmentTypeName = reader.ReadElementContentAsString(nameof(AssessmentTypeName), string.Empty);
            var definitionVersion = reader.ReadElementContentAsString(nameof(DefinitionVersion), string.Empty);
            // An empty DefinitionVersion becomes 0.
            DefinitionVersion = string.IsNullOrEmpty(definitionVersion) ? 0 : XmlConvert.ToInt32(definitionVersion);
            var date = reader.ReadElementContentAsString(nameof(Date), string.Empty);
            // As for WoundState, Date changes only when the parse succeeds. The empty text written
            // for a Guid.Empty Id leaves Date at its default.
            if (!string.IsNullOrEmpty(date) && OffsetDateTimePattern.GeneralIso.Parse(date).Success)
            {
                Date = OffsetDateTimePattern.GeneralIso.Parse(date).Value;
            }
            TimeZoneId = reader.ReadElementContentAsString(nameof(TimeZoneId), string.Empty);
        }

        /// <summary>
        /// Writes only the content of the assessment; XmlSerializer writes the enclosing element
        /// around it.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // When Id is Guid.Empty, MessageDateTime, Id and Date are all written as empty
            // elements, and ReadAssessmentAttributes turns these back into defaults.
            writer.WriteElementString(nameof(MessageDateTime), Id == Guid.Empty ? string.Empty : MessageDateTime.ToString(Constants.UtcDateTimeFormat));
            writer.WriteElementString(nameof(Id), Id == Guid.Empty ? string.Empty : Id.ToString());
            writer.WriteElementString(nameof(WoundId), WoundId?.ToString());
            writer.WriteElementString(nameof(PatientId), PatientId == Guid.Empty ? string.Empty : PatientId.ToString());
            writer.WriteElementString(nameof(AssessmentTypeId), AssessmentTypeId.ToString());
            writer.WriteElementString(nameof(AssessmentTypeName), AssessmentTypeName);
            writer.WriteElementString(nameof(DefinitionVersion), DefinitionVersion.ToString());
            writer.WriteElementString(nameof(Date), Id == Guid.Empty ? string.Empty : Date.ToString());
            writer.WriteElementString(nameof(TimeZoneId), TimeZoneId);

            // Sections are appended in the order ReadXml reads them. An empty LinkedOrders array
            // still writes its wrapper, but an empty Measurements array writes nothing.
            if (LinkedOrders != null)
            {
                WriteOrders(writer);
            }

            if (WoundState != null)
            {
                WriteWoundState(writer);
            }

            if (Measurements != null && Measurements.Any())
            {
                WriteMeasurements(writer);
            }
            
            if (Notes != null)
            {
                WriteNotes(writer);
            }
        }

        private void WriteWoundState(XmlWriter writer)
        {
            writer.WriteStartElement(XmlConvert.EncodeLocalName(nameof(WoundState)));
            // The three fields are blanked when the wound state's Id is Guid.Empty. Its notes go
            // inside a Notes element within WoundState.
            writer.WriteElementString(nameof(WoundState.Id), WoundState.Id == Guid.Empty ? string.Empty : WoundState.Id.ToString());
            writer.WriteElementString(nameof(WoundState.Date), WoundState.Id == Guid.Empty ? string.Empty : WoundState.Date.ToString());
            writer.WriteElementString(nameof(WoundState.TimeZoneId), WoundState.Id == Guid.Empty ? string.Empty : WoundState.TimeZoneId);
            writer.WriteStartElement(XmlConvert.EncodeLocalName(nameof(Notes)));
            WoundState.Notes.WriteXml(writer);
            writer.WriteEndElement();  // Notes
            writer.WriteEndElement();  // WoundState
        }

        private void WriteOrders(XmlWriter writer)
        {
            writer.WriteStartElement(XmlConvert.EncodeLocalName("LinkedOrders"));            
            foreach (var linkedOrder in LinkedOrders)
            {
                writer.WriteStartElement(OrderElementName);                
                // OrderId and Status are written empty when the order's Id is Guid.Empty.
                // ReadLinkedOrders turns these back into null and NoStatus.
                writer.WriteElementString(nameof(LinkedOrder.Id), linkedOrder.Id == Guid.Empty ? string.Empty : linkedOrder.Id.ToString());
                writer.WriteElementString(nameof(LinkedOrder.OrderId), linkedOrder.Id == Guid.Empty ? string.Empty : linkedOrder.OrderId);
                writer.WriteElementString(nameof(LinkedOrder.Status), linkedOrder.Id == Guid.Empty ? string.Empty : linkedOrder.Status.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void WriteNotes(XmlWriter writer)
        {
            writer.WriteStartElement(XmlConvert.EncodeLocalName(nameof(Notes)));
            Notes.WriteXml(writer);
            writer.WriteEndElement();
        }

        private void WriteMeasurements(XmlWriter writer)
        {
            writer.WriteStartElement(XmlConvert.EncodeLocalName(nameof(Measurements)));
            foreach (var measurement in Measurements)
            {
                // The variable becomes the element name, so it cannot be empty. EncodeLocalName
                // escapes characters that XML names do not allow, and ReadMeasurements reverses
                // this with DecodeName.
                if (string.IsNullOrEmpty(measurement.AttributeTypeVariable))
                {
                    throw new InvalidOperationException("Cannot serialise without a variable name");
                }

                writer.WriteStartElement(XmlConvert.EncodeLocalName(measurement.AttributeTypeVariable));
                // ReadMeasurements reads these two attributes back by the same literal names.
                writer.WriteAttributeString(Measurement.AttributeTypeNameElement, measurement.AttributeTypeName);
                writer.WriteAttributeString(Measurement.AttributeTypeIdElement, XmlConvert.ToString(measurement.AttributeTypeId));
                // This order must match the ten ReadMeasurementValue calls in ReadMeasurements.
                WriteMeasurementValue(writer, measurement.Area, nameof(measurement.Area));
                WriteMeasurementValue(writer, measurement.IslandArea, nameof(measurement.IslandArea));
                WriteMeasurementValue(writer, measurement.Perimeter, nameof(measurement.Perimeter));
                WriteMeasurementValue(writer, measurement.Ruler, nameof(measurement.Ruler));
                WriteMeasurementValue(writer, measurement.Length, nameof(measurement.Length));
                WriteMeasurementValue(writer, measurement.Width, nameof(measurement.Width));
                WriteMeasurementValue(writer, measurement.MeanDepth, nameof(measurement.MeanDepth));
                WriteMeasurementValue(writer, measurement.MaxDepth, nameof(measurement.MaxDepth));
                WriteMeasurementValue(writer, measurement.Volume, nameof(measurement.Volume));
                WriteMeasurementValue(writer, measurement.AreaReduction, nameof(measurement.AreaReduction));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private void WriteMeasurementValue(XmlWriter writer, MeasurementValue measurementValue, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new InvalidOperationException($"Cannot serialise a {nameof(MeasurementValue)} without a name");
            }

            writer.WriteStartElement(XmlConvert.EncodeLocalName(name));
            // Writes the three children in the order ReadMeasurementValue expects them.
            writer.WriteElementString(nameof(measurementValue.DisplayValue), measurementValue.DisplayValue);
            writer.WriteElementString(nameof(measurementValue.Value), measurementValue.Value);
            writer.WriteElementString(nameof(measurementValue.Unit), measurementValue.Unit);
            writer.WriteEndElement();
        }
    }
}
