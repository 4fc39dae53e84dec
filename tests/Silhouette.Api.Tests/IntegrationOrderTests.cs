using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Silhouette.Api.Integration;
using Silhouette.DataAccess.DataTypes;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// An order sent by the integration engine is checked field by field, and every problem is
    /// reported at once.
    /// </summary>
    public class IntegrationOrderTests
    {
        [Fact]
        public void An_order_with_a_long_id_and_a_date_without_offset_reports_both_and_takes_its_status_in_any_case()
        {
            // The id is one character too long. The lower-case status must be accepted, and the
            // date has no offset.
            var order = new IntegrationOrder
            {
                OrderId = new string('7', IntegrationOrderValidator.OrderIdMaximumLength + 1),
                Status = "active",
                ScheduledDateUtc = "2024-01-01T10:00:00"
            };

            var errors = IntegrationOrderValidator.IsValid(order);

            // Only the two bad fields are reported, in field order. The status gives no error.
            Assert.Equal(new[] { "OrderId", "ScheduledDateUtc" }, errors.Select(error => error.Field));
        }

        [Fact]
        public void Notes_with_a_lookup_and_a_unit_are_read_back_from_xml_field_by_field()
        {
            var notes = new NoteFieldCollection
            {
                Note("woundType", AttributeTypeDataType.Lookup, "[{\"Code\":\"PU\"},{\"Code\":\"VLU\"}]"),
                Note("location", AttributeTypeDataType.String, "Left heel", Guid.NewGuid()),
                Note("comment", AttributeTypeDataType.String, "Clean")
            };
            // A round trip through XmlSerializer, the form in which notes are sent.
            var serializer = new XmlSerializer(typeof(NoteFieldCollection));
            var xml = new StringWriter();
            serializer.Serialize(xml, notes);

            var read = (NoteFieldCollection)serializer.Deserialize(new StringReader(xml.ToString()));

            Assert.Equal(new[] { "woundType", "location", "comment" }, read.Select(note => note.Variable));
            // A lookup value is stored as a JSON array and read back with its codes in order.
            Assert.Equal(new[] { "PU", "VLU" }, LookupNoteValue.FromDatabaseValue(read[0].Value).Select(item => item.Code));
            Assert.Equal(new[] { "Left heel", "Clean" }, read.Skip(1).Select(note => note.Value));
        }

        private static NoteField Note(string variable, AttributeTypeDataType type, string value, Guid? unitId = null)
        {
            // UnitId is optional. Only the location note carries one.
            return new NoteField { Variable = variable, Type = type, Value = value, UnitId = unitId, AttributeTypeId = Guid.NewGuid(), AttributeTypeKey = Guid.NewGuid() };
        }
    }
}
