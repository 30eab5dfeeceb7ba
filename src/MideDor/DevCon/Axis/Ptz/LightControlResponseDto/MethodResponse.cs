/*
 * Top-level light-control JSON reply: method name, context and the data payload with the light
 * items.
 */
using Newtonsoft.Json;

namespace MideDor.DevCon.Axis.Ptz.LightControlResponseDto
{
    internal class MethodResponse
    {
        [JsonProperty("apiVersion")]
        public string ApiVersion { get; set; }

        [JsonProperty("context")] public string Context { get; set; }
        [JsonProperty("method")] public string Method { get; set; }
        [JsonProperty("data")] public ResponseData Data { get; set; }
    }
}
