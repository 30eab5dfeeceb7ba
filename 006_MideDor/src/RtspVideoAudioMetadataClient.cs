/*
 * Sets up an RTSP tunnel client for H.264 sessions, with state kept in an RtspH264Parser. The
 * constructor copies the caller's options into the parser. Each Parse*Response override lets the
 * base validate a reply and then passes it to one parser method, which stores SDP, transport and
 * channel values. StartReceiving turns the resolved stream type into channel descriptions, sends
 * the parsed SPS and PPS to the video callback, and blocks in an interleaved reader, so the
 * handshake must be complete before it is called.
 */
using System;
public class RtspVideoAudioMetadataClient : RtspTunnelBase
{
	/// <summary>
	/// After the base constructor runs, SessionState is replaced by a new RtspH264Parser, and the
	/// flags are stored on it as given.
	/// </summary>
	public RtspVideoAudioMetadataClient(string proxyAuthenticate, string server, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string host, int port, string path, bool baseOption, bool keepAlive,
		bool metadataValid, bool enabledByDefault, bool additionalOption,
		bool parseConfigHex, bool extendedOption)
		: base(proxyAuthenticate, server, streamType, host, port, path, baseOption, extendedOption)
	{
		SessionState = new RtspH264Parser();
		SessionState.IsSdpValid = true;
		SessionState.ProxyAuthenticateHeader =
			proxyAuthenticate;
		SessionState.ServerHeader = server;
		SessionState.KeepAliveEnabled =
			keepAlive;
		SessionState.ParseConfigHex =
			parseConfigHex;
		SessionState.IsEnabledByDefault =
			enabledByDefault;
		SessionState.RequestedStreamType =
			streamType;
		SessionState.IsMetadataValid =
			metadataValid;
		// The track readiness starts from the default TrackReadyState value.
		SessionState.MediaChannels =
			default(TrackReadyState);
		SessionState.AdditionalOption =
			additionalOption;
		SessionState.ContentBase =
			string.Format(
				"rtsp://{0}:{1}{2}",
				(object)host, (object)port,
				(object)Path);
	}

	protected override bool
		ParseOptionsResponse(string response)
	{
		// Passes the base result through unchanged; there is nothing extra to parse in the OPTIONS
		// reply here.
		if (!base.ParseOptionsResponse(response))
		{
			return false;
		}
		return true;
	}

	protected override bool
		ParseDescribeResponse(
			string response)
	{
		// The parser sees the DESCRIBE reply only after the base accepts it; the SDP it parses is
		// where SpsBytes and PpsBytes are read from later.
		if (!base.ParseDescribeResponse(response))
		{
			return false;
		}
		return
			SessionState.ParseSdp(response, true);
	}

	protected override bool
		ParseSetupVideoResponse(
			string response)
	{
		// A false here, from the base or from ParseSessionTransport, rejects the video SETUP
		// reply.
		if (!base.ParseSetupVideoResponse(response))
		{
			return false;
		}
		return
			SessionState.ParseSessionTransport(response, true);
	}

	protected override bool
		ParseSetupAudioResponse(
			string response)
	{
		// Port details from the audio SETUP reply go to ParseTransportPorts, but only after the
		// base check passes.
		if (!base.ParseSetupAudioResponse(response))
		{
			return false;
		}
		return
			SessionState.ParseTransportPorts(response, true);
	}

	protected override bool
		ParseSetupMetadataResponse(
			string response)
	{
		// Channel ids for metadata come from ParseChannelIds, after the base check.
		if (!base.ParseSetupMetadataResponse(response))
		{
			return false;
		}
		return
			SessionState.ParseChannelIds(response, true);
	}

	/// <summary>
	/// Creates a channel list from ResolvedStreamType, with video first, then audio, then metadata.
	/// It runs ReceiveLoop on the caller's thread and returns only when that loop does; an empty
	/// list throws instead.
	/// </summary>
	public override void StartReceiving(
		System.Action<byte[], bool> onVideo,
		System.Action<byte[], bool> onAudio,
		System.Action<byte[], bool> onMetadata,
		System.Action<byte[]> onControl,
		System.Threading.CancellationToken cancellationToken)
	{
		System.Collections.Generic.List<FrameChannelState> channels =
			new
			System.Collections.Generic.List<FrameChannelState>
				();
		// Any stream type that contains video, of which there are four, gets a video channel.
		if
		(
			(SessionState.ResolvedStreamType ==
			 MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio
			 ||
			 SessionState.ResolvedStreamType ==
			 MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly
			 ||
			 SessionState.ResolvedStreamType ==
			 MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType
				 .VideoaAndAudioAndMetadata ||
			 SessionState.ResolvedStreamType ==
			 MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType
				 .VideoAndMetadata)
		)
		{
			// The interleaved channel numbers are narrowed with Convert.ToByte, which throws for
			// values above 255 or below 0; H.264 start bytes go only to video.
			FrameChannelState videoChannel =
				new FrameChannelState
				(System.Convert.ToByte(SessionState
										   .InterleavedRtpChannel),
				 System.Convert.ToByte(SessionState
										   .InterleavedRtcpChannel),
				 SessionState.VideoPayloadType,
				 FrameStartCodes.GetFrameStartBytes(
					 Gardalor.Config.VideoStreamFormats.H264), false,
				 onVideo, onControl);
			channels.Add(videoChannel);
			// SPS and then PPS are sent to onVideo, flagged true, before the reader starts, so a
			// consumer gets them ahead of any received frame. Unlike a length check, nothing
			// filters these arrays here.
			onVideo.Invoke((SessionState as
					  RtspH264Parser).SpsBytes,
				 true);
			onVideo.Invoke((SessionState as
					  RtspH264Parser).PpsBytes,
				 true);
		}
		// VideoOnly and VideoAndMetadata get no audio channel.
		if
		(
			SessionState.ResolvedStreamType ==
			MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio
			||
			SessionState.ResolvedStreamType ==
			MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly ||
			SessionState.ResolvedStreamType ==
			MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType
				.VideoaAndAudioAndMetadata
		)
		{
			FrameChannelState audioChannel =
				new FrameChannelState
				(System.Convert.ToByte(SessionState
										   .ParsedInterleavedRtpChannel),
				 System.Convert.ToByte(SessionState
										   .ParsedInterleavedRtcpChannel),
				 SessionState.AudioPayloadType,
				 null, false, onAudio, onControl);
			channels.Add(audioChannel);
		}
		// The metadata channel exists only when the stream type names metadata.
		if (SessionState.ResolvedStreamType ==
			MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType
				.VideoAndMetadata ||
			SessionState.ResolvedStreamType ==
			MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType
				.VideoaAndAudioAndMetadata)
		{
			FrameChannelState metadataChannel =
				new FrameChannelState
				(System.Convert.ToByte(SessionState
										   .ChannelRtpId),
				 System.Convert.ToByte(SessionState
										   .ChannelRtcpId),
				 SessionState.MetadataPayloadType,
				 null, false, onMetadata, onControl);
			channels.Add(metadataChannel);
		}
		// If no branch matched, the list is empty and ApplicationException is thrown.
		if (channels.Count > 0)
		{
			// The reader is handed both tunnel streams, every built channel and the parser.
			RtspInterleavedReader7 reader =
				new RtspInterleavedReader7
					(GetConnection.GetStream(),
					 PostConnection.GetStream(), channels,
					 SessionState);
			reader.ReceiveLoop(cancellationToken);
		}
		else
		{
			throw new
				System.ApplicationException
					("Не удалось запустить прием данных по RTSP");
		}
	}
}
