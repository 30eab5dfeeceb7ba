namespace Gardalor.Config
{
	/// <summary>
	/// How a channel's device delivers its frames: connected to by the server (None), or pushing them to the server
	/// itself (the real-time channel manager gives such a channel the push service instead of the device's own
	/// camera service).
	/// </summary>
	public enum PushTypes
	{
		None = 0,
		PushAvigilon = 1,
		RealtimeFramesPubSub = PushAvigilon,
	}
}
