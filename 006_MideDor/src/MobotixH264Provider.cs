/*
 * Describes an RTSP H.264 stream with a fixed path and port 554, and picks the frame parser from
 * the media transport mode.
 */
using Gardalor;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Контекст Mobotix h.264 для работы IP устройств.
/// </summary>
class MobotixH264Provider : RtspStreamBase
{
	public MobotixH264Provider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override string GetStreamPath()
	{
		return "/mobotix.h264";
	}

	protected override int GetPort()
	{
		return 554;
	}

	protected override StreamFrameParser CreateFrameDecoder()
	{
		// Interleaved mode carries RTP inside the RTSP TCP connection, so it needs the RTSP-RTP
		// parser; every other mode uses the UDP parser.
		if (base.GetMediaTransportMode() == ConnectionType.Interleaved)
		{
			return ChunkReaderFactory.Create<RtspRtpFrameParser>(DeviceName);
		}
		else
		{
			return ChunkReaderFactory.Create<RtpUdpFrameParser>(DeviceName);
		}
	}
}
