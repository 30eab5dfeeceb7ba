using System;
using Newtonsoft.Json;

namespace MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms.Thermal.Json
{
    /// <summary>
    /// Reads a flag that the camera sends as text ("true"/"false") into a bool (FaceCaptureRecord's
    /// captureEndMark and the like); writes it back as text.
    /// </summary>
    internal class StringToBoolJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool) || objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Boolean)
            {
                return (bool)reader.Value;
            }
            return bool.Parse(Convert.ToString(reader.Value));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((bool)value) ? "true" : "false");
        }
    }
}
