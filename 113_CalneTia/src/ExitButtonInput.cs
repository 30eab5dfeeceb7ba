/*
 * Exit-button input mapped from JSON: device reference, input index and type as text.
 */
using Newtonsoft.Json;

internal class ExitButtonInput
{
    [JsonProperty("device_id")]
    public DeviceRef DeviceId { get; set; }
    [JsonProperty("input_index")]
    public string InputIndex { get; set; }
    [JsonProperty("type")]
    public string Type { get; set; }
}
