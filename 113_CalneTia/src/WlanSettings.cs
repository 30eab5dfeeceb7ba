/*
 * WLAN settings of a device, with every field kept as a raw JSON string for callers to interpret.
 */
using Newtonsoft.Json;

class WlanSettings
{
    [JsonProperty("enabled")]
    public string Enabled { get; set; }

    [JsonProperty("operation_mode")]
    public string OperationMode { get; set; }

    [JsonProperty("auth_type")]
    public string AuthType { get; set; }

    [JsonProperty("encryption_type")]
    public string EncryptionType { get; set; }
}
