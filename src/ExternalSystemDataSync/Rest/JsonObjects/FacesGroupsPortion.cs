/*
 * JSON shape of a paged list of group summaries. It carries the offset, portion and total_count
 * numbers beside the groups array.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Rest.JsonObjects
{
	[Serializable, GardalorSerializable]
	internal class FacesGroupsPortion
	{
		[JsonProperty("offset")]
		public Int32 Offset { get; set; }

		[JsonProperty("portion")]
		public Int32 Portion { get; set; }

		[JsonProperty("total_count")]
		public Int32 TotalCount { get; set; }

		[JsonProperty("groups")]
		public IEnumerable<ShortGroupDescription> Groups { get; set; }
	}
}
