/*
 * Adds a color string to the group summary, serialised after its Order -1 fields.
 */
using System;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Rest.JsonObjects
{
	[Serializable, GardalorSerializable]
	internal class DetailedGroupDescription : ShortGroupDescription
	{
		[JsonProperty("color", Order = 0)]
		public String Color { get; set; }
	}
}
