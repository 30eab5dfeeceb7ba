/*
 * A push request listing the channel, server, event type, message text and the users to receive
 * it. ChannelId and ServerId are strings here, while the other types use Guid ids.
 */
namespace MessengerBotIntegration.SmartAssistant.Types.RestTypes
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    [Serializable]
    [GardalorSerializable]
    public class PushNotification
    {
        [JsonProperty("ChannelId")]
        public string ChannelId { get; set; }

        [JsonProperty("ServerId")]
        public string ServerId { get; set; }

        [JsonProperty("EventType")]
        public string EventType { get; set; }

        [JsonProperty("ChannelName")]
        public string ChannelName { get; set; }

        /// <summary>
        /// Uses the serializer's default date handling rather than the millisecond converter.
        /// </summary>
        [JsonProperty("DateTime")]
        public DateTime DateTime { get; set; }

        [JsonProperty("MessageToSend")]
        public string MessageToSend { get; set; }

        /// <summary>
        /// Embeds full user records, not just their ids.
        /// </summary>
        [JsonProperty("UsersToSend")]
        public List<User> UsersToSend { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class User
    {
        [JsonProperty("Id")]
        public Guid Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("PassHash")]
        public string PassHash { get; set; }

        /// <summary>
        /// Only carried as data; nothing in this type filters out blocked users.
        /// </summary>
        [JsonProperty("IsBlocked")]
        public bool IsBlocked { get; set; }

        [JsonProperty("UserGroup")]
        public Guid UserGroup { get; set; }
    }
}
