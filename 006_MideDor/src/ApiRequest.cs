/*
 * Json.NET request body: each property maps to the named JSON field, and Data carries a
 * LightCollection.
 */
using Newtonsoft.Json;

internal class ApiRequest
{
    #region properties

    [JsonProperty("apiVersion")]
    public string ApiVersion { get; set; }

    [JsonProperty("context")]
    public string Context { get; set; }

    [JsonProperty("method")]
    public string Method { get; set; }

    [JsonProperty("data")]
    public LightCollection Data { get; set; }

    #endregion //properties
}
