/*
 * Sets up an RTSP tunnel client that keeps its session state in an RtspResponseParser12 and then
 * receives interleaved RTP data. The constructor loads the caller's flags into that parser. Each
 * Parse*Response override lets the base reject a reply first and then forwards the text to one
 * parser method. StartReceiving maps the resolved stream type to channel descriptions and blocks
 * in a reader loop, with no codec setup bytes pushed ahead of the frames.
 */
using System;
public class RtspVideoOnlyClient : RtspTunnelBase
{
	/// <summary>
	/// A new RtspResponseParser12 replaces any SessionState the base constructor assigned, and the
	/// flags are copied onto it as given.
	/// </summary>
	public RtspVideoOnlyClient(string proxyAuthenticate, string server, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string host, int port, string path, bool baseOption, bool keepAlive,
		bool metadataValid, bool enabledByDefault, bool additionalOption,
		bool parseConfigHex, bool extendedOption)
		: base(proxyAuthenticate, server, streamType, host, port, path, baseOption, extendedOption)
	{
		SessionState = new RtspResponseParser12();
		SessionState.IsSdpValid = true;
		SessionState.ProxyAuthenticateHeader =
			proxyAuthenticate;
		SessionState.ServerHeader = server;
		SessionState.KeepAliveEnabled =
			keepAlive;
		SessionState.IsEnabledByDefault =
			enabledByDefault;
		SessionState.ParseConfigHex =
			parseConfigHex;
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
		// The result matches the base check, true or false, because this override adds no parsing.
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
		// The base must accept the DESCRIBE reply before ParseSdp runs; either failing returns
		// false.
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
		// The video SETUP reply is parsed only after the base accepts it.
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
		// Audio transport ports are parsed only when the base check passes.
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
		// Metadata channel ids are parsed only when the base check passes.
		if (!base.ParseSetupMetadataResponse(response))
		{
			return false;
		}
		return
			SessionState.ParseChannelIds(response, true);
	}

	/// <summary>
	/// Collects a FrameChannelState for each media kind in ResolvedStreamType, in the order video,
	/// audio, metadata, then runs ReceiveLoop on the calling thread. Nothing is sent to onVideo
	/// before the loop starts.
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
		// VideoAndAudio, VideoOnly, VideoaAndAudioAndMetadata and VideoAndMetadata each get a
		// video channel.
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
			// Convert.ToByte throws if either interleaved channel number is outside 0–255; only
			// this channel carries the H.264 frame start bytes.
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
		}
		// AudioOnly, VideoAndAudio and VideoaAndAudioAndMetadata get an audio channel built from
		// the ParsedInterleaved* fields.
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
		// VideoAndMetadata and VideoaAndAudioAndMetadata add a metadata channel built from
		// ChannelRtpId and ChannelRtcpId.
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
		// A stream type outside these lists leaves no channels, and ApplicationException is
		// thrown.
		if (channels.Count > 0)
		{
			// Both tunnel streams, the channels and the parser are passed to the reader.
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
