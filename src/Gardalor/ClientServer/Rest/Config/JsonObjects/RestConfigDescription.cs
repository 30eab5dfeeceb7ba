/*
 * Carries the current configuration id and server id returned by the config description resource.
 */
using System;

namespace Gardalor.ClientServer.Rest.Config.JsonObjects
{
	[Serializable]
	[GardalorSerializable]
	public class RestConfigDescription
	{
		public Guid ConfigId { get; set; }
		public Guid CurrentServerId { get; set; }
	}
}
