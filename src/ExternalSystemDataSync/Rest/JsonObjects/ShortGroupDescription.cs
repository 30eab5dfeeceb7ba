/*
 * JSON shape of a group summary and the base of DetailedGroupDescription. Its dates go through
 * UtcDateTimeConverter.
 */
using System;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Rest.JsonObjects
{
	[Serializable, GardalorSerializable]
	internal class ShortGroupDescription
	{
		[JsonProperty("id", Order = -1)]
		public Guid Id { get; set; }

		[JsonProperty("external_id", Order = -1)]
		public String ExternalId { get; set; }

		[JsonProperty("name", Order = -1)]
		public String Name { get; set; }

		/// <summary>
		/// Nullable, so a missing or null intercept value stays null rather than becoming false.
		/// </summary>
		[JsonProperty("intercept", Order = -1)]
		public Boolean? Intercept { get; set; }

		[JsonProperty("modification_time", Order = -1)]
		[JsonConverter(typeof(UtcDateTimeConverter))]
		public DateTime ModificationTimeUtc { get; set; }

		[JsonProperty("external_sys_id", Order = -1)]
		public String ExternalSysId { get; set; }
	}
}
