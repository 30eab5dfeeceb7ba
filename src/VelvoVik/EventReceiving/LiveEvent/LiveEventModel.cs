using Newtonsoft.Json;
using System;

namespace VelvoVik.EventReceiving.LiveEvent
{
    [JsonObject(Title = "liveEvent")]
    internal class LiveEventModel
    {
        /// <summary>
        /// Kept as a string; parsing the time is left to consumers.
        /// </summary>
        [JsonProperty("eventTime")]
        public string EventTime { get; set; }
        /// <summary>
        /// Numeric codes matched against ZallerenEventType and ZallerenEventSubType; values outside
        /// those enums still deserialize as plain ints.
        /// </summary>
        [JsonProperty("eventType")]
        public int EventType { get; set; }
        [JsonProperty("eventSubType")]
        public int EventSubType { get; set; }
        [JsonProperty("tokenType")]
        public string TokenType { get; set; }
        [JsonProperty("tokenNumber")]
        public int TokenNumber { get; set; }
        [JsonProperty("userId")]
        public int UserId { get; set; }
        [JsonProperty("userName")]
        public string UserName { get; set; }
        [JsonProperty("deviceId")]
        public int DeviceId { get; set; }
        [JsonProperty("areaName")]
        public string AreaName { get; set; }
        [JsonProperty("details")]
        public string Details { get; set; }

        /// <summary>The door the event happened at, as the channel's door filter reads it: the event's device.</summary>
        internal int DoorId => DeviceId;
    }

/// <summary>
/// The reason argument is accepted but not stored.
/// </summary>
internal class McObfuscationAttribute : Attribute
{
	public McObfuscationAttribute(string reason)
	{}
}
}
