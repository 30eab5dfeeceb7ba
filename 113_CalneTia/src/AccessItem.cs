using Newtonsoft.Json;

/// <summary>
/// An object of the access-control server's lists (a device or a door): its id and name as the server sends them, and
/// the id of the group it belongs to (AccessControlDataClient reads them, the configurator's tree shows them).
/// </summary>
public abstract class AccessItem
{
    [JsonProperty("id")]
    public virtual string Id { get; set; }

    [JsonProperty("name")]
    public virtual string Name { get; set; }

    public abstract string ParentId { get; }
}

/// <summary>
/// A group of the access-control server's lists (a device group or a door group): its id, name, nesting level from 0
/// (the server's depth) and the id of the group it is nested in.
/// </summary>
public abstract class AccessGroup
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("depth")]
    public int Level { get; set; }

    public abstract string ParentId { get; }
}
