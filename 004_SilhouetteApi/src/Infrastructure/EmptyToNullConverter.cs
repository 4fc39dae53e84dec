/*
 * JSON.NET converter for string values: a null or "" read becomes null, and strings are written
 * unchanged.
 */
using Newtonsoft.Json;
using System;

namespace Silhouette.Api.Infrastructure
{
    public class EmptyToNullConverter : JsonConverter
    {
        /// <summary>
        /// This is a separate default serializer with no converters, so reads and writes here never
        /// pass back through this converter.
        /// </summary>
        private readonly JsonSerializer stringSerializer = new JsonSerializer();

        public override bool CanConvert(Type objectType) => objectType == typeof(string);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var s = stringSerializer.Deserialize<string>(reader);
            if (string.IsNullOrEmpty(s))
            {
                s = null;
            }
            return s;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            stringSerializer.Serialize(writer, value);
    }
}
