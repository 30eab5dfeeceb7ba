/*
 * Json.NET-mapped classes for device and device-group API responses. DeviceGroupResponse and
 * DeviceResponse each pair a payload with a ResponseStatus. DeviceGroupCollection carries a total
 * and a list of DeviceNode rows, and the other classes hold ids, names, version info, modes and
 * system settings. Only members marked with JsonProperty are bound to named JSON keys.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

internal class DeviceGroupResponse
{
    [JsonProperty("DeviceGroupCollection")]
    public DeviceGroupCollection Groups { get; set; }

    [JsonProperty("Response")]
    public ResponseStatus Response { get; set; }
}

internal class ParentReference
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

[DebuggerDisplay("{Name} Id={Id} Depth={Depth}")]
internal class DeviceNode : AccessGroup
{
    /// <summary>
    /// These fields have no JsonProperty attribute, so they are set through SetId, SetName and
    /// SetDepth rather than read from the "id" or "name" keys.
    /// </summary>
    private string id;
    private string name;
    private int depth;

    public string GetId() => id;
    public void SetId(string e) => id = e;

    /// <summary>
    /// Parent is read without a null check, so when "parent_id" is missing from the JSON this
    /// getter throws NullReferenceException.
    /// </summary>
    public override string ParentId => Parent.Id;

    public string GetName() => name;
    public void SetName(string e) => name = e;

    [JsonProperty("description")]
    public string Description { get; set; }

    public int GetDepth() => depth;
    public void SetDepth(int e) => depth = e;

    [JsonProperty("parent_id")]
    public ParentReference Parent { get; set; }
}

internal class DeviceGroupCollection
{
    [JsonProperty("total")]
    public string Total { get; set; }

    [JsonProperty("rows")]
    public List<DeviceNode> Rows { get; set; }
}

internal class DeviceResponse
{
    [JsonProperty("DeviceCollection")]
    public DevicePage Devices { get; set; }

    [JsonProperty("Response")]
    public ResponseStatus Response { get; set; }
}

internal class DeviceGroup
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

internal class DeviceRef
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

internal class DeviceVersionInfo
{
    [JsonProperty("product_name")]
    public string ProductName { get; set; }

    [JsonProperty("hardware")]
    public string Hardware { get; set; }

    [JsonProperty("firmware")]
    public string Firmware { get; set; }

    [JsonProperty("kernel")]
    public string Kernel { get; set; }

    [JsonProperty("firmware_rev")]
    public string FirmwareRev { get; set; }

    [JsonProperty("kernel_rev")]
    public string KernelRev { get; set; }
}

internal class DeviceMode
{
    [JsonProperty("device_id")]
    public string DeviceId { get; set; }

    [JsonProperty("mode")]
    public string Mode { get; set; }
}

internal class DeviceSystemSettings
{
    /// <summary>
    /// Every setting, including the enable and use flags, is kept as a string exactly as sent
    /// rather than converted to bool or number.
    /// </summary>
    [JsonProperty("timezone")]
    public string Timezone { get; set; }

    [JsonProperty("sync_time")]
    public string SyncTime { get; set; }

    [JsonProperty("interphone_type")]
    public string InterphoneType { get; set; }

    [JsonProperty("enable_clear_on_tamper")]
    public string EnableClearOnTamper { get; set; }

    [JsonProperty("use_alphanumeric")]
    public string UseAlphanumeric { get; set; }

    [JsonProperty("camera_frequency")]
    public string CameraFrequency { get; set; }

    [JsonProperty("use_card_operation")]
    public string UseCardOperation { get; set; }
}

/// <summary>
/// IdOnly and WiegandIdHolder have the same shape: a single "id" string.
/// </summary>
internal class IdOnly
{
    [JsonProperty("id")]
    public string Id { get; set; }
}

internal class WiegandIdHolder
{
    [JsonProperty("id")]
    public string Id { get; set; }
}
