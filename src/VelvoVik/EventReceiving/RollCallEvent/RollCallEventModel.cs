/*
 * Maps a JSON rollCallEvent to a report id, a type string and two nested payloads. One payload is
 * muster data, with the user and when they mustered. The other is a marked-safe record, with the
 * user and who marked them safe. Nothing here checks which payload is filled, and an absent
 * property leaves its reference null.
 */
using Newtonsoft.Json;

namespace VelvoVik.EventReceiving.RollCallEvent
{
    [JsonObject(Title = "rollCallEvent")]
    internal class RollCallEventModel
    {
        [JsonProperty("rollCallReportId")]
        public int RollCallReportId { get; set; }
        /// <summary>
        /// Kept as the raw string; nothing here maps it to an enum.
        /// </summary>
        [JsonProperty("rollCallEventType")]
        public string RollCallEventType { get; set; }

        [JsonProperty("musterEventData")]
        public MusterEventData MusterEventData { get; set; }
        [JsonProperty("markedSafeRecordEventData")]
        public MarkedSafeRecord MarkedSafeRecordEventData { get; set; }
    }

/// <summary>
/// Declared after the model, inside its namespace (the global UserInfo is RequestBodies.cs').
/// </summary>
internal class MusterEventData
{
    [JsonProperty("userId")]
    public int UserId { get; set; }
    [JsonProperty("musteredAt")]
    public string MusteredAt { get; set; }
}

internal class MarkedSafeRecord
{
    [JsonProperty("userId")]
    public int UserId { get; set; }
    [JsonProperty("markedSafeBy")]
    public UserInfo MarkedSafeBy { get; set; }
}

internal class UserInfo
{
    [JsonProperty("id")]
    public int Id { get; set; }
    [JsonProperty("name")]
    public string Name { get; set; }
}
}
