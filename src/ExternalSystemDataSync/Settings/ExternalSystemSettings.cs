/*
 * Abstract base of the old per-system settings objects; each subclass exposes a name and an id,
 * serialized first, which the converter reads to choose the concrete type.
 */
using System;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Settings
{
    /// <summary>
    /// Used only to deserialize old settings
    /// </summary>
    [System.AlarusSerializable]
    [Obsolete("Used only to deserialize old settings from 3.3")]
    [JsonObject]
    [Serializable]
    public abstract class ExternalSystemSettings
    {
        [JsonProperty("name", Order = -1)]
        public abstract string Name { get; internal set; }

        [JsonProperty("id", Order = -1)]
        public abstract Guid Id { get; internal set; }
    }
}
