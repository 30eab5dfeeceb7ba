/*
 * Defines the shapes Newtonsoft.Json fills from a JSON reply about lights. The reply has an
 * envelope with apiVersion, context and method strings, and a data object whose items array
 * becomes a list of per-light records. Each record holds the light's id and type, its on/off and
 * automatic-mode flags, its LED count and its error state. The JSON keys are the names given in
 * the JsonProperty attributes, and each property simply reads and writes its backing field.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// One light's entry. Any key missing from the JSON keeps the default value, so strings stay null,
/// flags stay false and NrOfLEDs stays 0.
/// </summary>
internal class LightStatus
{
    string lightId;
    string lightType;
    bool enabled;
    bool synchronizeDayNightMode;
    bool lightState;
    bool automaticIntensityMode;
    bool automaticAngleOfIlluminationMode;
    int nrOfLEDs;
    bool error;
    string errorInfo;
    [JsonProperty("lightId")]
    public string LightId
    {
        get { return lightId; }
        set { lightId = value; }
    }
    [JsonProperty("lightType")]
    public string LightType
    {
        get { return lightType; }
        set { lightType = value; }
    }
    [JsonProperty("enabled")]
    public bool Enabled
    {
        get { return enabled; }
        set { enabled = value; }
    }
    [JsonProperty("synchronizeDayNightMode")]
    public bool SynchronizeDayNightMode
    {
        get { return synchronizeDayNightMode; }
        set { synchronizeDayNightMode = value; }
    }
    [JsonProperty("lightState")]
    public bool LightState
    {
        get { return lightState; }
        set { lightState = value; }
    }
    [JsonProperty("automaticIntensityMode")]
    public bool AutomaticIntensityMode
    {
        get { return automaticIntensityMode; }
        set { automaticIntensityMode = value; }
    }
    [JsonProperty("automaticAngleOfIlluminationMode")]
    public bool AutomaticAngleOfIlluminationMode
    {
        get { return automaticAngleOfIlluminationMode; }
        set { automaticAngleOfIlluminationMode = value; }
    }
    [JsonProperty("nrOfLEDs")]
    public int NrOfLEDs
    {
        get { return nrOfLEDs; }
        set { nrOfLEDs = value; }
    }
    [JsonProperty("error")]
    public bool Error
    {
        get { return error; }
        set { error = value; }
    }
    /// <summary>
    /// ErrorInfo is independent of Error, so it may be null whether Error is true or false.
    /// </summary>
    [JsonProperty("errorInfo")]
    public string ErrorInfo
    {
        get { return errorInfo; }
        set { errorInfo = value; }
    }
}

internal class ApiEnvelope
{
    string apiVersion;
    string context;
    string method;
    LightList data;
    [JsonProperty("apiVersion")]
    public string ApiVersion
    {
        get { return apiVersion; }
        set { apiVersion = value; }
    }
    [JsonProperty("context")]
    public string Context
    {
        get { return context; }
        set { context = value; }
    }
    [JsonProperty("method")]
    public string Method
    {
        get { return method; }
        set { method = value; }
    }
    /// <summary>
    /// Holds the nested data object and stays null when the JSON has no data key.
    /// </summary>
    [JsonProperty("data")]
    public LightList Data
    {
        get { return data; }
        set { data = value; }
    }
}

internal class LightList
{
    /// <summary>
    /// Items stays null, not an empty list, when the items key is missing or set to null. An empty
    /// JSON array gives an empty list.
    /// </summary>
    List<LightStatus> items;
    [JsonProperty("items")]
    public List<LightStatus> Items
    {
        get { return items; }
        set { items = value; }
    }
}
