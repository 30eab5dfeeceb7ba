/*
 * Plain data classes that Newtonsoft.Json fills from BioStar access-event JSON, with each
 * JsonProperty attribute mapping a snake_case key onto a property. AccessEvent nests device, door
 * list, user, user group, event type and timezone objects. A single deserialize call therefore
 * builds the whole event graph, and any key that is absent leaves its property null or default.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using CalneTia.Common;

public class EventUserGroup
{
    [JsonProperty("id")]
    public string GroupId { get; set; }

    [JsonProperty("name")]
    public string GroupName { get; set; }
}

public class EventUser
{
    [JsonProperty("user_id")]
    public string UserId { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// Nullable, so a missing or null "photo_exists" stays null instead of reading as false.
    /// </summary>
    [JsonProperty("photo_exists")]
    public bool? PhotoExists { get; set; }
}

/// <summary>
/// Has no members; it only gives event message classes a common base type.
/// </summary>
public abstract class EventMsg
{
}

[System.Diagnostics.DebuggerDisplay("{EventTypeId.Name} {DeviceId.Name} {UserIdentifier.Name}")]
public class AccessEvent : EventMsg
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("event_type_id")]
    public AlertSettings EventType { get; set; }

    [JsonProperty("index")]
    public string Index { get; set; }

    [JsonProperty("datetime")]
    public System.DateTime EventDateTime { get; set; }

    [JsonProperty("server_datetime")]
    public System.DateTime ServerDateTime { get; set; }

    [JsonProperty("device_id")]
    public DeviceId Device { get; set; }

    /// <summary>
    /// Stays null, not empty, when the JSON has no "door_id_list" key.
    /// </summary>
    [JsonProperty("door_id_list")]
    public List<Door2> Doors { get; set; }

    [JsonProperty("parameter")]
    public string Parameter { get; set; }

    [JsonProperty("is_dst")]
    public string IsDst { get; set; }

    [JsonProperty("timezone")]
    public UtcOffset Timezone { get; set; }

    [JsonProperty("temperature")]
    public string Temperature { get; set; }

    [JsonProperty("user_id_name")]
    public string UserIdName { get; set; }

    /// <summary>
    /// Here "user_id" holds a whole user object, while EventUser reads its own nested "user_id" as
    /// a string.
    /// </summary>
    [JsonProperty("user_id")]
    public EventUser User { get; set; }

    [JsonProperty("user_group_id")]
    public EventUserGroup UserGroup { get; set; }
}

public class DeviceId
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

public class Door2
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}
