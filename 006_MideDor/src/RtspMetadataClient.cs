/*
 * Sets up an RTSP tunnel client whose session state lives in an RtspHeaderParser, then maps the
 * negotiated stream type to interleaved channels and runs a reader over them. The constructor
 * fills the parser with the caller's options. Each Parse*Response override runs the base check
 * first and, only when it passes, hands the same response text to one parser method, so the parser
 * fills in SDP, transport and channel fields as each reply arrives. StartReceiving reads those
 * fields, so the handshake must have finished before it is called.
 */
using System;
public class RtspMetadataClient : RtspTunnelBase
{
	/// <summary>
	/// Any SessionState the base constructor assigned is replaced with a fresh RtspHeaderParser,
	/// and the flags such as keepAlive, metadataValid and parseConfigHex are copied onto it
	/// unchanged.
	/// </summary>
	public RtspMetadataClient(string proxyAuthenticate, string server, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string host, int port, string path, bool baseOption, bool keepAlive,
		bool metadataValid, bool enabledByDefault, bool additionalOption,
		bool parseConfigHex, bool extendedOption)
		: base(proxyAuthenticate, server, streamType, host, port, path, baseOption, extendedOption)
	{
		SessionState = new RtspHeaderParser();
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
		// Each new client starts from the default TrackReadyState value.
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

	/// <summary>
	/// Adds no check of its own: it returns false exactly when the base parse fails and true
	/// otherwise.
	/// </summary>
	protected override bool
		ParseOptionsResponse(string response)
	{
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
		// The base check short-circuits, so the SDP body is parsed into SessionState only for a
		// reply the base accepted; the result is then the parser's own verdict.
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
		// StartReceiving later reads the video interleaved channel numbers from this same parser,
		// so a failure here should stop the session before receiving starts.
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
		// The audio SETUP reply goes to ParseTransportPorts; the audio channel later uses the
		// ParsedInterleaved* fields.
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
		// The metadata SETUP reply goes to ParseChannelIds; the metadata channel later uses
		// ChannelRtpId and ChannelRtcpId.
		if (!base.ParseSetupMetadataResponse(response))
		{
			return false;
		}
		return
			SessionState.ParseChannelIds(response, true);
	}

	/// <summary>
	/// Builds one FrameChannelState for each media kind that ResolvedStreamType includes, in the
	/// order video, audio, metadata. It then stays in the reader's ReceiveLoop on the calling
	/// thread until that loop returns. Every channel shares onControl.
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
		// Video is included for VideoAndAudio, VideoOnly, VideoaAndAudioAndMetadata and
		// VideoAndMetadata; AudioOnly gets no video channel.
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
			// Convert.ToByte throws if a channel number falls outside 0–255. Only the video
			// channel gets the H.264 frame start bytes; audio and metadata pass null.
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
			// SessionState was created as an RtspHeaderParser in the constructor, so the as-cast
			// finds it unless SessionState has been replaced. Null arrays and arrays of 4 bytes or
			// fewer are skipped, so a 4-byte ConfigBytes is never sent.
			if
			((SessionState as RtspHeaderParser)
				.ConfigBytes != null &&
			 (SessionState as
			  RtspHeaderParser).ConfigBytes
			 .Length > 4)
			{
				// This runs before ReceiveLoop starts, so the consumer gets the config bytes,
				// flagged true, ahead of any received frame.
				onVideo.Invoke((SessionState as
						  RtspHeaderParser).ConfigBytes,
						 true);
			}
		}
		// Audio is included for VideoAndAudio, AudioOnly and VideoaAndAudioAndMetadata.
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
		// VideoAndMetadata, for example, yields a video channel and a metadata channel but no
		// audio channel.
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
		// Any other ResolvedStreamType leaves the list empty, and the method throws
		// ApplicationException instead of starting a reader.
		if (channels.Count > 0)
		{
			// The reader gets both tunnel connection streams, the channel list and the parser
			// itself, so it can consult session state while reading.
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
