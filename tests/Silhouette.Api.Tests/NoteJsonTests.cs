using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NodaTime;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Note;
using Silhouette.DataAccess.DataTypes;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// The API's JSON settings (which the program also uses) write a note as its attribute type id
    /// and its value, the value in the form of its data type.
    /// </summary>
    public class NoteJsonTests
    {
        /// <summary>
        /// A fixed id so the written JSON can be compared with it.
        /// </summary>
        private static readonly Guid AttributeTypeId = new Guid("0c9a4d1e-64a5-4d47-9a5e-3f3b1a2c7e11");

        [Fact]
        public void A_text_note_is_written_with_its_attribute_type_and_its_text()
        {
            var note = new NoteDto { AttributeTypeId = AttributeTypeId, Value = NoteValue.CreateByType(AttributeTypeDataType.Text, "Left heel") };

            var json = JObject.Parse(JsonConvert.SerializeObject(note, JsonConfiguration.GetApiSerializerSettings()));

            // The settings write camel-case property names.
            Assert.Equal(AttributeTypeId, (Guid)json["attributeTypeId"]);
            Assert.Equal("Left heel", (string)json["value"]);
        }

        [Fact]
        public void A_date_note_is_written_in_the_ISO_form_of_NodaTime()
        {
            // The cast to LocalDate? passes the value in the nullable form Date expects.
            var note = new NoteDto { AttributeTypeId = AttributeTypeId, Value = NoteValue.CreateByType(AttributeTypeDataType.Date, (LocalDate?)new LocalDate(2024, 3, 1)) };

            var json = JObject.Parse(JsonConvert.SerializeObject(note, JsonConfiguration.GetApiSerializerSettings()));

            // NodaTime's ISO form of a LocalDate: year-month-day with no time.
            Assert.Equal("2024-03-01", (string)json["value"]);
        }

        [Fact]
        public void A_stored_text_note_is_read_back_with_its_text()
        {
            // Built from the stored form rather than from a typed value, and must write the same
            // text.
            var note = new NoteDto { AttributeTypeId = AttributeTypeId, Value = NoteValue.CreateFromDatabase(AttributeTypeDataType.Text, Guid.NewGuid(), "Left heel", Silhouette.DataAccess.Domain.AssessmentType.Type.Wound) };

            var json = JObject.Parse(JsonConvert.SerializeObject(note, JsonConfiguration.GetApiSerializerSettings()));

            Assert.Equal("Left heel", (string)json["value"]);
        }
    }
}
