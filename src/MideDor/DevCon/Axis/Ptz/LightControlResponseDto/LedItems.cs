/*
 * Holds one light entry from the camera's light-control JSON reply. Each property is bound by its
 * JsonProperty name, and a field missing from the JSON keeps its default value of null, false or
 * 0.
 */
using Newtonsoft.Json;

namespace MideDor.DevCon.Axis.Ptz.LightControlResponseDto
{
    internal class LedItems
    {
        [JsonProperty("lightId")] public string LightId { get; set; }
        [JsonProperty("lightType")] public string LightType { get; set; }
        [JsonProperty("enabled")] public bool Enabled { get; set; }
        [JsonProperty("synchronizeDayNightMode")] public bool SynchronizeDayNightMode { get; set; }
        [JsonProperty("lightState")] public bool LightState { get; set; }
        [JsonProperty("automaticIntensityMode")] public bool AutomaticIntensityMode { get; set; }
        [JsonProperty("automaticAngleOfIlluminationMode")] public bool AutomaticAngleOfIlluminationMode { get; set; }
        [JsonProperty("nrOfLEDs")] public int NrOfLEDs { get; set; }
        /// <summary>
        /// Error and ErrorInfo carry a failure reported for this particular light.
        /// </summary>
        [JsonProperty("error")] public bool Error { get; set; }
        [JsonProperty("errorInfo")] public string ErrorInfo { get; set; }
    }
}
