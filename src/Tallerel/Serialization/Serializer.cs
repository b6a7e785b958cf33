using System;
using Newtonsoft.Json;

namespace Tallerel.Serialization
{
    /// <summary>
    /// Converts objects to and from the JSON the booking server speaks: property names as in C#,
    /// enums as their numbers, dates as ISO 8601 text (yyyy-MM-ddTHH:mm:ss, with a zone only when
    /// the value has one) and time zones as their ids.
    /// </summary>
    public static class Serializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new TimeZoneInfoConverter() }
        };

        public static string JsonSerialize(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        /// <exception cref="FormatException">The text is not JSON of a <typeparamref name="T"/>.</exception>
        public static T JsonDeserialize<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, Settings);
            }
            catch (JsonException ex)
            {
                throw new FormatException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes a time zone as its id, which the server echoes back unchanged, and reads it back
        /// through <see cref="TimeZoneInfo.FindSystemTimeZoneById"/>.
        /// </summary>
        private class TimeZoneInfoConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(TimeZoneInfo);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(((TimeZoneInfo)value).Id);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                try
                {
                    return TimeZoneInfo.FindSystemTimeZoneById((string)reader.Value);
                }
                catch (TimeZoneNotFoundException ex)
                {
                    throw new JsonSerializationException(ex.Message, ex);
                }
            }
        }
    }
}
