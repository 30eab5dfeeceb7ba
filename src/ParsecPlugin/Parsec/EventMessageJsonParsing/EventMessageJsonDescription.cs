/*
 * The deserialization target for one resolved hardware event string. Each JSON key is mapped to a
 * property by its JsonProperty name. Most fields arrive as ResolvedValue pairs of raw and resolved
 * text, while Date and CardCode stay plain strings.
 */
using System;
using Newtonsoft.Json;

namespace ParsecPlugin.Parsec.EventMessageJsonParsing
{
    [Serializable]
    [GardalorSerializable]
    class EventMessageJsonDescription
    {
        [JsonProperty("ID")]
        public Guid Id { set; get; }

        [JsonProperty("Index")]
        public int Index { set; get; }

        [JsonProperty("ParentID")]
        public Guid ParentId { set; get; }

        [JsonProperty("Code")]
        public ResolvedValue Code { set; get; }

        [JsonProperty("Classes")]
        public ResolvedValue[] Classes { set; get; }

        /// <summary>
        /// Component is filled from the JSON key named "JsonProperty", so a key named "Component"
        /// in the input is not read into it.
        /// </summary>
        [JsonProperty("JsonProperty")]
        public ResolvedValue Component { set; get; }

        [JsonProperty("Territories")]
        public ResolvedValue[] Territories { set; get; }

        /// <summary>
        /// Kept as the raw date text; nothing here parses it into a date.
        /// </summary>
        [JsonProperty("Date")]
        public string Date { set; get; }

        [JsonProperty("CardCode")]
        public string CardCode { set; get; }

        [JsonProperty("User")]
        public ResolvedValue User { set; get; }

        [JsonProperty("Operator")]
        public ResolvedValue Operator { set; get; }

        [JsonProperty("Workstation")]
        public ResolvedValue Workstation { set; get; }

        [JsonProperty("Part")]
        public ResolvedValue Part { set; get; }

        [JsonProperty("Details")]
        public ResolvedValue Details { set; get; }
    }
}
