using System;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// A channel's event that the client's info channel to the channel's server is down (065's InfoChannelReceiver raises
	/// it at subscription when the channel is neither connected nor connecting, and when the connection breaks).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class NoInfoChannelConnection : RawEvent
	{
	}
}
