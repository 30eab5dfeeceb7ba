namespace MessengerBotIntegration.SmartAssistant.Types.RestTypes.Queues
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;

    /// <summary>
    /// Unlike the other types, the queue types have no GardalorSerializable attribute; they are
    /// only given JSON names.
    /// </summary>
    [Serializable]
    public class QueueChannelData
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("zones")]
        public IEnumerable<QueueZoneData> Zones { get; set; }
    }

    [Serializable]
    public class QueueChannelsData
    {
        [JsonProperty("queue_channels")]
        public List<QueueChannelData> Channels { get; set; }
    }
}
