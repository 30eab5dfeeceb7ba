/*
 * Maps JSON for rooms, their doors and their parent building, along with a paged room list and a
 * door query reply, using Newtonsoft.Json attributes. Room alone has behaviour: it extends
 * AccessGroup and answers ParentId from its nested building.
 */
using Newtonsoft.Json;
using System.Diagnostics;
using System.Collections.Generic;

#region request
[DebuggerDisplay("{Name} Id={Id} Depth={Depth}")]
internal class Room : AccessGroup
{
    /// <summary>
    /// Id, name and depth carry no JsonProperty attribute and are reached only through the Get/Set
    /// method pairs below.
    /// </summary>
    private string id = null;

    private string name = null;

    private int depth;

    [JsonProperty(PropertyName = "description")]
    public string Description { get; set; } = null;

    /// <summary>
    /// The parent_id key holds a nested object with id and name rather than a bare identifier, so
    /// it binds to Building.
    /// </summary>
    [JsonProperty(PropertyName = "parent_id")]
    public Building ParentBuilding { get; set; } = null;

    public string GetId() => id;
    public void SetId(string e) => id = e;
    public string GetName() => name;
    public void SetName(string e) => name = e;
    public int GetDepth() => depth;
    public void SetDepth(int e) => depth = e;
    [JsonProperty(PropertyName = "doors")]
    public List<Door3> Doors { get; set; } = null;
    /// <summary>
    /// Reads through ParentBuilding, so that must be set before ParentId is read or a
    /// NullReferenceException follows.
    /// </summary>
    public override string ParentId => ParentBuilding.Id;
}

internal class Building
{
    [JsonProperty(PropertyName = "id")]
    public string Id { get; set; } = null;
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; } = null;
}

internal class Door3
{
    [JsonProperty(PropertyName = "id")]
    public string Id { get; set; } = null;
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; } = null;
    [JsonProperty(PropertyName = "status")]
    public string Status { get; set; } = null;
}
#endregion

#region response
internal class RoomPage
{
    /// <summary>
    /// Total is typed as text, so parse it before comparing it with Rows.Count.
    /// </summary>
    [JsonProperty(PropertyName = "total")]
    public string Total { get; set; }

    [JsonProperty(PropertyName = "rows")]
    public List<Room> Rows { get; set; }
}

internal class DoorQueryResponse
{
    [JsonProperty(PropertyName = "DoorCollection")]
    public DoorListResponse DoorCollection { get; set; } = null;

    [JsonProperty(PropertyName = "Response")]
    public ResponseStatus Response { get; set; } = null;
}
#endregion
