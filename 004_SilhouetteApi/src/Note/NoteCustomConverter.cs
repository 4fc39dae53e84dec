/*
 * Converts a NoteDto to and from JSON as an object with "attributeTypeId" and "value" properties.
 * On write, the note's value is matched against its variant. Strings are written directly, and
 * every other variant is handed to the serializer. On read, the whole token is loaded and the
 * attribute type id is read first. The data type that AttributeTypeTypeCache holds for that id
 * then decides which CLR type the "value" token becomes before NoteValue.CreateByType wraps it.
 */
using NodaTime;
using Silhouette.Api.AttributeFile;
using Silhouette.Api.Image.Dtos;
using Silhouette.DataAccess.DataTypes;
using System;

namespace Silhouette.Api.Note
{
    public class NoteCustomConverter : Newtonsoft.Json.JsonConverter
    {
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            var note = (NoteDto)value;
            writer.WriteStartObject();
            writer.WritePropertyName("attributeTypeId");
            writer.WriteValue(note.AttributeTypeId);

            writer.WritePropertyName("value");
            // Match takes one handler per variant. Dates, date-times and arrays go through
            // serializer.Serialize, so any converters registered on the serializer are used for
            // them. Only strings bypass the serializer.
            note.Value.Match(
                (string s, AttributeTypeDataType t) => { writer.WriteValue(s); },
                (LocalDate? date, AttributeTypeDataType t)  => { serializer.Serialize(writer, date); },
                (OffsetDateTime? datetime, AttributeTypeDataType t)  => { serializer.Serialize(writer, datetime); },
                (ImageDto[] images, AttributeTypeDataType t)  =>   { serializer.Serialize(writer, images); },
                (AttributeFileDto[] files, AttributeTypeDataType t)  => { serializer.Serialize(writer, files); },
                (UserListNoteValue[] userListValues, AttributeTypeDataType t)  => { serializer.Serialize(writer, userListValues); },
                (DataAccess.DataTypes.LookupNoteValue[] lookupValues, AttributeTypeDataType t)=> { serializer.Serialize(writer, lookupValues); }
                );
            writer.WriteEndObject();
        }

        public override bool CanConvert(Type objectType)
        {
            // Only the exact NoteDto type matches; a subclass of NoteDto is not handled by this
            // converter.
            return typeof(NoteDto) == objectType;
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType,
            object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            var result = new NoteDto();

            // Load jObject from stream
            var jObject = Newtonsoft.Json.Linq.JToken.ReadFrom(reader);
            
            // The id has to be read before the value, because the value's target type is chosen
            // from it.
            result.AttributeTypeId = jObject["attributeTypeId"].ToObject<Guid>(serializer);

            // A missing "value" property gives null here, and GetNoteValue then passes a null
            // value to CreateByType.
            var noteValue = jObject["value"];
            
            result.Value = GetNoteValue(serializer, result.AttributeTypeId, noteValue);
            return result;
        }

        /// <summary>
        /// Gets the note value.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        /// <param name="attributeTypeId">The attribute type identifier.</param>
        /// <param name="noteValue">The note value.</param>
        /// <returns>NoteValue.</returns>
        private NoteValue GetNoteValue(Newtonsoft.Json.JsonSerializer serializer, Guid attributeTypeId, Newtonsoft.Json.Linq.JToken? noteValue)
        {
            // The data type comes from the cache and not from the JSON, so the same attribute type
            // id always yields the same target type.
            var dataType = AttributeTypeTypeCache.Instance.GetDataType(attributeTypeId);
            object? value =null;
            if (noteValue != null)
            {
                // Types not listed here fall back to string. For example, a UserList attribute has
                // its "value" array read as UserListNoteValue[], and any unlisted type has it read
                // as a string.
                value = dataType switch
                {
                    AttributeTypeDataType.Date => noteValue.ToObject<LocalDate?>(serializer),
                    AttributeTypeDataType.DateTime => noteValue.ToObject<OffsetDateTime?>(serializer),
                    AttributeTypeDataType.ImageCapture => noteValue.ToObject<ImageDto[]>(serializer),
                    AttributeTypeDataType.BinaryData => noteValue.ToObject<AttributeFileDto[]>(serializer),
                    AttributeTypeDataType.UserList => noteValue.ToObject<UserListNoteValue[]>(serializer),
                    AttributeTypeDataType.Lookup => noteValue.ToObject<DataAccess.DataTypes.LookupNoteValue[]>(serializer),
                    _ => noteValue.ToObject<string>(serializer)
                };
        
            }

            // CreateByType also receives a null value when "value" was absent or null, so it
            // decides how an empty note is represented.
            return NoteValue.CreateByType(dataType, value);
        }
    }
}
