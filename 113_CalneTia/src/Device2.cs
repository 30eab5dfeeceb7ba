/*
 * Maps one device record read from JSON onto an AccessItem, with nested objects for version,
 * system, Wiegand, WLAN, event filter and barcode settings. Most scalar fields stay strings, so
 * callers parse numbers and flags themselves.
 */
using Newtonsoft.Json;

/// <summary>
/// The debugger shows the name, then the id.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{Name} {Id}")]
class Device2 : AccessItem
{
    /// <summary>
    /// With no JsonProperty attribute, Json.NET matches the JSON key to the property name and
    /// ignores case when reading.
    /// </summary>
    public override string Name { get; set; }

    /// <summary>
    /// Read from DeviceGroupId each time it is accessed, so it throws NullReferenceException when
    /// the record has no device group.
    /// </summary>
    public override string ParentId { get { return DeviceGroupId.Id; } }

    public override string Id { get; set; }


    [JsonProperty("device_type_id")]
    public DeviceGroup DeviceTypeId { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("device_group_id")]
    public DeviceRef DeviceGroupId { get; set; }

    [JsonProperty("version")]
    public DeviceVersionInfo Version { get; set; }

    [JsonProperty("system")]
    public DeviceSystemSettings SystemSettings { get; set; }

    [JsonProperty("dst1")]
    public string PrimaryDestination { get; set; }

    [JsonProperty("dst2")]
    public string SecondaryDestination { get; set; }

    [JsonProperty("wiegand")]
    public WiegandSettings Wiegand { get; set; }

    [JsonProperty("wlan")]
    public WlanSettings Wlan { get; set; }

    [JsonProperty("event_filter")]
    public EventFilter EventFilterConfig { get; set; }

    [JsonProperty("barcode")]
    public BarcodeSettings Barcode { get; set; }

    [JsonProperty("pktversion")]
    public string PacketVersion { get; set; }

    [JsonProperty("support_occupancy")]
    public string SupportOccupancy { get; set; }
}
