/// <summary>
/// Runs an RTSP session over the base TCP connection with an RtspH264Parser as SessionState, then
/// streams interleaved media to callbacks. The constructor loads credentials and flags into that
/// parser. The Parse*Response overrides chain to the base first and only then let SessionState read
/// SDP, transport ports or channel ids. StartReceiving builds per-kind FrameChannelState entries
/// from ResolvedStreamType. For video it also passes the parser's SpsBytes and PpsBytes to onVideo
/// before RtspInterleavedReader7 begins reading the socket stream.
/// </summary>
public class RtspFrameStartSource : RtspTcpConnection {
	public RtspFrameStartSource (string login, string password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string host, int port, string path, bool connectionFlag, bool keepAlive, bool metadataValid, bool enabledByDefault, bool extendedMode, bool parseConfigHex, bool transportFlag) : base (login, password, streamType, host, port, path, connectionFlag, transportFlag) {
		// StartReceiving casts SessionState back to RtspH264Parser to reach SpsBytes and PpsBytes,
		// so this concrete type must stay.
		SessionState = new RtspH264Parser();
		SessionState.IsSdpValid = false;
		SessionState.ProxyAuthenticateHeader = login;
		SessionState.ServerHeader = password;
		SessionState.KeepAliveEnabled = keepAlive;
		SessionState.ParseConfigHex = parseConfigHex;
		SessionState.IsEnabledByDefault = enabledByDefault;
		SessionState.RequestedStreamType = streamType;
		SessionState.IsMetadataValid = metadataValid;
		SessionState.MediaChannels = default (TrackReadyState);
		SessionState.ExtendedMode = extendedMode;
		SessionState.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, Path);
	}

	protected override bool ParseOptionsResponse (string response) {

		// Accepts exactly what the base accepts.
		if (!base.ParseOptionsResponse (response)) {
			return false;
		}
		return true;
	}

	protected override bool ParseDescribeResponse (string response) {

		// When the base check fails, SessionState is never asked to parse the SDP.
		if (!base.ParseDescribeResponse (response)) {
			return false;
		}
		return SessionState.ParseSdp (response, false);
	}

	protected override bool ParseSetupVideoResponse (string response) {

		if (!base.ParseSetupVideoResponse (response)) {
			return false;
		}
		return SessionState.ParseSessionTransport (response, false);
	}

	protected override bool ParseSetupAudioResponse (string response) {

		if (!base.ParseSetupAudioResponse (response)) {
			return false;
		}
		return SessionState.ParseTransportPorts (response, false);
	}

	protected override bool ParseSetupMetadataResponse (string response) {

		if (!base.ParseSetupMetadataResponse (response)) {
			return false;
		}
		return SessionState.ParseChannelIds (response, false);
	}

	public override void StartReceiving (System.Action<byte[], bool> onVideo, System.Action<byte[], bool> onAudio, System.Action<byte[], bool> onMetadata, System.Action<byte[]> onRaw, System.Threading.CancellationToken cancellationToken) {

		System.Collections.Generic.List<FrameChannelState> channels = new System.Collections.Generic.List<FrameChannelState> ();
		// These four stream types include video; any other resolved type skips this block.
		if (SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata) {
			// Unlike the audio and metadata channels, which pass null here, the video channel gets
			// frame start bytes from FrameStartCodes.
			var videoChannel = new FrameChannelState (System.Convert.ToByte (SessionState.InterleavedRtpChannel), System.Convert.ToByte (SessionState.InterleavedRtcpChannel), SessionState.VideoPayloadType, FrameStartCodes.GetFrameStartBytes (Gardalor.Config.VideoStreamFormats.Mjpeg), false, onVideo, onRaw);
			channels.Add (videoChannel);
			// Both calls are flagged true and happen before ReceiveLoop starts, so onVideo sees
			// SPS and then PPS ahead of any packet from the stream.
			onVideo ((SessionState as RtspH264Parser).SpsBytes, true);
			onVideo ((SessionState as RtspH264Parser).PpsBytes, true);
		}
		if (SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata) {
			// Audio ids come from the Parsed* fields, not from the video ones; Convert.ToByte
			// throws if either does not fit in a byte.
			var audioChannel = new FrameChannelState (System.Convert.ToByte (SessionState.ParsedInterleavedRtpChannel), System.Convert.ToByte (SessionState.ParsedInterleavedRtcpChannel), SessionState.AudioPayloadType, null, false, onAudio, onRaw);
			channels.Add (audioChannel);
		}
		if (SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata) {
			// Only the two metadata-bearing types reach this block; VideoOnly, for example, yields
			// a single video entry.
			var metadataChannel = new FrameChannelState (System.Convert.ToByte (SessionState.ChannelRtpId), System.Convert.ToByte (SessionState.ChannelRtcpId), SessionState.MetadataPayloadType, null, false, onMetadata, onRaw);
			channels.Add (metadataChannel);
		}
		// An empty list means the resolved type matched no block, which is reported by the
		// exception below rather than by an idle reader.
		if (channels.Count > 0) {
			// Blocks the calling thread for as long as ReceiveLoop runs; the cancellation token is
			// handed straight to it.
			var reader = new RtspInterleavedReader7 (socket.GetStream (), socket.GetStream (), channels, SessionState);
			reader.ReceiveLoop (cancellationToken);
		} else {
			throw new System.ApplicationException ("Не удалось запустить прием данных по RTSP");
		}
	}
}
