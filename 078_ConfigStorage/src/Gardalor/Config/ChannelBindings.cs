using System;

namespace Gardalor.Config
{
	/// <summary>
	/// The servers one channel is bound to: the one it runs on, the reserve, the replication and the video analytics
	/// server (Guid.Empty where there is none).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ChannelBindings
	{
		public Guid ServerId { get; set; }

		public Guid ReservedServerId { get; set; }

		public Guid ReplicationServerId { get; set; }

		public Guid VideoAnalyticsServerId { get; set; }
	}
}
