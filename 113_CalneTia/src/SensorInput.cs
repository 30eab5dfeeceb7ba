/*
 * Door sensor input mapped from JSON, shaped like ExitButtonInput but with the apb_use_door_sensor
 * value added as text.
 */
using Newtonsoft.Json;

internal class SensorInput
{
    [JsonProperty("device_id")]
    public DeviceRef DeviceId { get; set; }
    [JsonProperty("input_index")]
    public string InputIndex { get; set; }
    [JsonProperty("type")]
    public string Type { get; set; }
    [JsonProperty("apb_use_door_sensor")]
    public string ApbUseDoorSensor { get; set; }
}
