/*
 * Maps a door record from JSON, nesting typed objects for the entry device, group, relay, sensor
 * and exit button, and keeping the other values as unparsed text. The parent link is read from the
 * group object.
 */
using System.Diagnostics;
using Newtonsoft.Json;

[DebuggerDisplay("{Name}")]
internal class Door : AccessItem
{
    /// <summary>
    /// These fields are private and have no JsonProperty, so Newtonsoft leaves them alone and only
    /// SetName and SetTitle change them.
    /// </summary>
    private string name;
    private string title;

    [JsonProperty("status")]
    public string Status { get; set; }
    [JsonProperty("entry_device_id")]
    public Channel EntryDeviceId { get; set; }
    [JsonProperty("open_duration")]
    public string OpenDuration { get; set; }
    [JsonProperty("open_timeout")]
    public string OpenTimeout { get; set; }
    [JsonProperty("open_once")]
    public string OpenOnce { get; set; }
    [JsonProperty("door_group_id")]
    public BiostarNamedItem DoorGroupId { get; set; }
    [JsonProperty("relay_output_id")]
    public RelayBinding RelayOutputId { get; set; }
    [JsonProperty("sensor_input_id")]
    public SensorInput SensorInputId { get; set; }
    [JsonProperty("exit_button_input_id")]
    public ExitButtonInput ExitButtonInputId { get; set; }
    [JsonProperty("unconditional_lock")]
    public string UnconditionalLock { get; set; }

    public string GetName() => name;
    public void SetName(string value) => name = value;
    public string GetTitle() => title;
    public void SetTitle(string value) => title = value;

    /// <summary>
    /// Throws NullReferenceException when door_group_id was missing or null in the JSON.
    /// </summary>
    public override string ParentId => DoorGroupId.Id;
}
