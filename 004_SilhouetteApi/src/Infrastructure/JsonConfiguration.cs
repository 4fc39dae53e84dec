/*
 * Builds the JSON.NET settings used for API output: indented text, camelCase property names,
 * NodaTime types resolved against the tz database, and the note converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NodaTime;
using NodaTime.Serialization.JsonNet;
using Silhouette.Api.Note;
using System;

namespace Silhouette.Api.Infrastructure
{
    public static class JsonConfiguration
    {
        /// <summary>
        /// Built once, on first access to Value, and shared after that; Lazy's default mode makes
        /// that first build thread-safe. GetApiSerializerSettings itself returns a new instance on
        /// each call.
        /// </summary>
        public static readonly Lazy<JsonSerializerSettings> JsonSettings = new Lazy<JsonSerializerSettings>(GetApiSerializerSettings);

        public static JsonSerializerSettings GetApiSerializerSettings()
        {
            var jsonSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            // Configure Newtonsoft Json.NET settings to work with NodaTime
            jsonSettings.ConfigureForNodaTime(DateTimeZoneProviders.Tzdb);
            jsonSettings.Converters.Add(new NoteCustomConverter());

            return jsonSettings;
        }
    }
}
