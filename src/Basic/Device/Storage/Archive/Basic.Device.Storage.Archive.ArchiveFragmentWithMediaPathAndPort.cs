/*
 * Archive fragment that also carries a media path and an RTSP port, which defaults to 554.
 */
using System;
using Gardalor.IpDevices.Storage.Archive;

namespace Basic.Device.Storage.Archive
{
	[Serializable]
	public class ArchiveFragmentWithMediaPathAndPort : ArchiveFragment
	{
		/// <summary>
		/// Both added fields are NonSerialized, so binary serialization drops them.
		/// </summary>
		[NonSerialized] private readonly string _mediaPath;
		[NonSerialized] private readonly int _rtspPort;

		public string MediaPath => _mediaPath;
		public int RtspPort => _rtspPort;


		public ArchiveFragmentWithMediaPathAndPort(
			DateTime startTime,
			DateTime endTime,
			string mediaPath,
			int rtspPort = 554) : base(startTime, endTime)
		{
			_mediaPath = mediaPath;
			_rtspPort = rtspPort;
		}
	}
}
