/*
 * Json.NET model of one light's status: JsonProperty binds each property to a camelCase JSON
 * field, covering the light's id and type, its on/off state, its automatic modes, its LED count
 * and error details.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class LightStatus
{
    #region properties

    [JsonProperty("lightId")]
    public string LightId { get; set; }

    [JsonProperty("lightType")]
    public string LightType { get; set; }

    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("synchronizeDayNightMode")]
    public bool SynchronizeDayNightMode { get; set; }

    [JsonProperty("lightState")]
    public bool LightState { get; set; }

    [JsonProperty("automaticIntensityMode")]
    public bool AutomaticIntensityMode { get; set; }

    [JsonProperty("automaticAngleOfIlluminationMode")]
    public bool AutomaticAngleOfIlluminationMode { get; set; }

    [JsonProperty("nrOfLEDs")]
    public int NrOfLEDs { get; set; }

    /// <summary>
    /// Error is only a flag; the text is in ErrorInfo, which Json.NET leaves null when the field is
    /// absent.
    /// </summary>
    [JsonProperty("error")]
    public bool Error { get; set; }

    [JsonProperty("errorInfo")]
    public string ErrorInfo { get; set; }


    #endregion //properties
}
