/*
 * A single queue zone within a channel, carrying an id, a name and an integer count under
 * lowercase JSON names.
 */
namespace MessengerBotIntegration.SmartAssistant.Types.RestTypes.Queues
{
    using System;

    using Newtonsoft.Json;

    [Serializable]
    public class QueueZoneData
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }
    }
}
