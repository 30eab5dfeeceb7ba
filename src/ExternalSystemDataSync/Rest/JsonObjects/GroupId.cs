/*
 * Single-field JSON object for a group reference, which FaceMapper wraps and unwraps.
 */
using System;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Rest.JsonObjects
{
	[Serializable, GardalorSerializable]
	internal class GroupId
	{
		[JsonProperty("id")]
		public Guid Id { get; set; }
	}
}
