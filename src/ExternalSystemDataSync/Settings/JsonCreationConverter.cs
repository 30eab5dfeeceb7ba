/*
 * Read-only Json.NET converter: it buffers the whole JSON object, lets the subclass pick the
 * instance from its fields, then fills that instance from the buffer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExternalSystemDataSync.Settings
{
    internal abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract T CreateEmptyInstance(JObject jObject, Type objectType);

        /// <summary>
        /// With CanWrite false, Json.NET serializes these types normally and does not call
        /// WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            var target = CreateEmptyInstance(jObject, objectType);

            // A new reader over the buffered JObject is needed because the original reader has
            // already consumed the object.
            var jsonReader = jObject.CreateReader();
            serializer.Populate(jsonReader, target);

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException("JsonCreationConverter should only be used while deserializing.");
        }

    }
}
