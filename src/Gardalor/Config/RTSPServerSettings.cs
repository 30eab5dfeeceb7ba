using System;

namespace Gardalor.Config
{
	/// <summary>
	/// The server's RTSP server: whether it runs, its port, and whether MJPEG streams are offered
	/// over it too.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class RTSPServerSettings
	{
		public bool IsEnabled { get; set; }

		public int Port { get; set; }

		public bool IsMjpegEnabled { get; set; }
	}
}
