/*
 * JSON shape of a paged list of face summaries, with the same offset, portion and total_count
 * numbers as FacesGroupsPortion.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Rest.JsonObjects
{
	[Serializable, GardalorSerializable]
	internal class FacesPortion
	{
		[JsonProperty("offset")]
		public Int32 Offset { get; set; }

		[JsonProperty("portion")]
		public Int32 Portion { get; set; }

		[JsonProperty("total_count")]
		public Int32 TotalCount { get; set; }

		[JsonProperty("faces")]
		public IEnumerable<ShortFaceDescription> Faces { get; set; }
	}
}
