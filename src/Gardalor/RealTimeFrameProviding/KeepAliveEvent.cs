using System;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// Sent on a streamed answer (an event stream, an info channel) while there is nothing else to send, so the
	/// receiver knows the server is still there; receivers pass it over.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class KeepAliveEvent : RawEvent
	{
	}
}
