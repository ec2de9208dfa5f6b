/*
 * Newtonsoft.Json converter that reads a List<T> from either a JSON array or a single value,
 * wrapping a lone value in a one-element list. CanWrite is false, so the serializer writes such
 * lists with its default output.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace talrerio.im.Entity
{
    internal class SingleOrArrayConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(List<T>));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Array)
            {
                return token.ToObject<List<T>>();
            }
            return new List<T> { token.ToObject<T>() };
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The serializer never reaches this because CanWrite is false; only a direct call
            // throws.
            throw new NotSupportedException();
        }
    }
}
