using System;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// A channel's event that the client's info channel to the channel's server is up (065's InfoChannelReceiver);
	/// IsJustStarted: the connection is still being set up.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class EstablishedInfoChannelConnectionEvent : RawEvent
	{
		public bool IsJustStarted { get; set; }
	}
}
