/*
 * Pairs a raw value from the event JSON with its resolved display text. Both parsing helpers throw
 * on null or malformed Raw.
 */
using System;
using Newtonsoft.Json;

namespace ParsecPlugin.Parsec.EventMessageJsonParsing
{
    [Serializable]
    [GardalorSerializable]
    class ResolvedValue
    {
        [JsonProperty("Raw")]
        public string Raw { set; get; }

        [JsonProperty("Resolved")]
        public string Resolved { set; get; }

        public Guid GetRawAsGuid()
        {
            return Guid.Parse(Raw);
        }

        public int GetRawAsInteger()
        {
            return int.Parse(Raw);
        }
    }
}
