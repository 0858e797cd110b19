/*
 * Lets Json.NET store System.Version values as plain strings in both directions.
 */
using System;
using Newtonsoft.Json;

namespace IxneVia.BL.Interfaces.Enums.Converters
{
    /// <summary>
    /// A System.Version as its JSON string, e.g. "1.2.3.0"; null both ways.
    /// </summary>
    public class MyVersionJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Version);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            // A token that is not a string fails the cast, and text that is not a valid version
            // makes the Version constructor throw.
            return new Version((string)reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            // Version.ToString writes only the parts that were set, so a version parsed from "1.2"
            // is written back as "1.2".
            writer.WriteValue(value.ToString());
        }
    }
}
