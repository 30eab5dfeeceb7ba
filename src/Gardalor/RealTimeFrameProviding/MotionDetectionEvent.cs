using System;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// The server's motion detector found motion in a frame of the channel; raised for every such frame, and the event
	/// streams let through at most one a second per channel.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class MotionDetectionEvent : RawEvent
	{
	}

	/// <summary>
	/// The motion the server's motion detector found in the channel is over: the first frame without motion after
	/// frames with it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class NoMotionDetectionEvent : RawEvent
	{
	}
}
