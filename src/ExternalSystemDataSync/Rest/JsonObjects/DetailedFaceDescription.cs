/*
 * Extends the face summary with image strings and group ids. Order 0 puts these after the base
 * fields, which use Order -1.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Rest.JsonObjects
{
	[Serializable, GardalorSerializable]
	internal class DetailedFaceDescription : ShortFaceDescription
	{
		[JsonProperty("face_images", Order = 0)]
		public IEnumerable<String> FaceImagesInBase64 { get; set; }

		[JsonProperty("groups", Order = 0)]
		public IEnumerable<GroupId> Groups { get; set; }
	}
}
