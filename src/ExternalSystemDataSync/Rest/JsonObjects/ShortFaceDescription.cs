/*
 * JSON shape of a face summary and the base of DetailedFaceDescription. Order -1 makes these
 * fields serialise first.
 */
using System;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Rest.JsonObjects
{
	[Serializable, GardalorSerializable]
	internal class ShortFaceDescription
	{
		[JsonProperty("id", Order = -1)]
		public Guid Id { get; set; }

		[JsonProperty("external_id", Order = -1)]
		public String ExternalId { get; set; }

		[JsonProperty("first_name", Order = -1)]
		public String FirstName { get; set; }

		[JsonProperty("patronymic", Order = -1)]
		public String Patronymic { get; set; }

		[JsonProperty("second_name", Order = -1)]
		public String SecondName { get; set; }

		[JsonProperty("additional_info", Order = -1)]
		public String AdditionalInfo { get; set; }

		/// <summary>
		/// Written through UtcDateTimeConverter, so it leaves with millisecond precision and a
		/// trailing Z.
		/// </summary>
		[JsonProperty("modification_time", Order = -1)]
		[JsonConverter(typeof(UtcDateTimeConverter))]
		public DateTime ModificationTimeUtc { get; set; }

		/// <summary>
		/// Filled from Code by FaceMapper.ToDetailDescription.
		/// </summary>
		[JsonProperty("external_sys_id", Order = -1)]
		public String ExternaSyslId { get; set; }
	}
}
