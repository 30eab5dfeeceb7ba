/*
 * Supplies the RTSP base provider with a media path and TCP port chosen from the sub-stream's type
 * and format, and tells the client to pass over corrupted video packets.
 */
using Gardalor.RealTimeFrameProviding;
using System;
using Gardalor;

/// <summary>
/// RTSP-поток
/// </summary>
internal class ValnovanRtspStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
	public static readonly int MainRtspPort = 50010;
	public static readonly int AlternativeRtspPort = 50020;
	/// <summary>
	/// Added to a default port for non-MJPEG streams, so main goes from 50010 to 50030 and
	/// alternative from 50020 to 50040.
	/// </summary>
	private const int NonMjpegPortOffset = 20;

	public ValnovanRtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		client.BypassCorruptedVideoPackets(true);
	}

	protected override string GetMediaPath()
	{
		string streamName = String.Empty;

		if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
		{
			// Any stream type other than Main gets the second path.
			streamName = (subParams.StreamType == Gardalor.StreamTypes.Main ? "/VideoStream1" : "/VideoStream2");
		}
		else
		{
			streamName = (subParams.StreamType == Gardalor.StreamTypes.Main ? "/VideoStream3" : "/VideoStream4");
		}

		return streamName;
	}

	protected override Int32 GetTcpPort()
	{
		// An externally defined port wins regardless of format; any stream type other than Main
		// uses the alternative port entry.
		int port = (subParams.StreamType == Gardalor.StreamTypes.Main)
				? (conParams.ExternalNetworkPortStorage[MainRtspPort].IsExternallyDefined
					? conParams.ExternalNetworkPortStorage[MainRtspPort].PortValue
					: (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG ? MainRtspPort : MainRtspPort + NonMjpegPortOffset))
				: (conParams.ExternalNetworkPortStorage[AlternativeRtspPort].IsExternallyDefined
					? conParams.ExternalNetworkPortStorage[AlternativeRtspPort].PortValue
					: (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG ? AlternativeRtspPort : AlternativeRtspPort + NonMjpegPortOffset));

		return port;
	}
}
