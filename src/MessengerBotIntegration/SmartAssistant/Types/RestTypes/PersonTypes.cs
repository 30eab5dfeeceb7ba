/*
 * Short descriptions of persons and groups, used directly in paged lists and as bases for the
 * detailed types. Every property uses Order -1, so these fields come before the Order 0 fields of
 * derived types. Modification times use the millisecond converter.
 */
using System;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.Types.RestTypes
{
    [Serializable]
    [GardalorSerializable]
    public class ShortPersonDescription
    {
        [JsonProperty("id", Order = -1)]
        public Guid Id { get; set; }

        [JsonProperty("first_name", Order = -1)]
        public string FirstName { get; set; }

        [JsonProperty("patronymic", Order = -1)]
        public string Patronymic { get; set; }

        [JsonProperty("second_name", Order = -1)]
        public string SecondName { get; set; }

        [JsonProperty("additional_info", Order = -1)]
        public string AdditionalInfo { get; set; }

        /// <summary>
        /// The Z is literal in the converter's format and no conversion is applied, so a value that
        /// is not already UTC is written with its local clock reading.
        /// </summary>
        [JsonConverter(typeof(UtcMillisecondsDateTimeConverter))]
        [JsonProperty("modification_time", Order = -1)]
        public DateTime ModificationTimeUtc { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class ShortGroupDescription
    {
        [JsonProperty("id", Order = -1)]
        public Guid Id { get; set; }

        [JsonProperty("external_id", Order = -1)]
        public string ExternalId { get; set; }

        [JsonProperty("name", Order = -1)]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so an absent or null intercept stays distinct from false.
        /// </summary>
        [JsonProperty("intercept", Order = -1)]
        public bool? Intercept { get; set; }

        /// <summary>
        /// The same converter as for persons, so group times have the same millisecond format.
        /// </summary>
        [JsonProperty("modification_time", Order = -1)]
        [JsonConverter(typeof(UtcMillisecondsDateTimeConverter))]
        public DateTime ModificationTimeUtc { get; set; }
    }
}
