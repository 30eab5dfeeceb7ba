/// <summary>
/// Runs an RTSP session over the base TCP connection using an RtspHeaderParser as SessionState,
/// then hands received media to callbacks. The constructor writes credentials and option flags into
/// that parser. Each Parse*Response override requires base success before SessionState parses SDP,
/// transport ports or channel ids. StartReceiving turns ResolvedStreamType into FrameChannelState
/// entries. It sends the parser's ConfigBytes to onVideo once, when they are long enough, then
/// hands control to RtspInterleavedReader7 on the socket stream.
/// </summary>
public class RtspMetadataSource : RtspTcpConnection {
	public RtspMetadataSource (string login, string password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string host, int port, string path, bool connectionFlag, bool keepAlive, bool metadataValid, bool enabledByDefault, bool extendedMode, bool parseConfigHex, bool transportFlag) : base (login, password, streamType, host, port, path, connectionFlag, transportFlag) {
		// StartReceiving casts SessionState back to RtspHeaderParser to read ConfigBytes, so it
		// must stay this type.
		SessionState = new RtspHeaderParser();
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

		// Only the base verdict matters here; no extra parsing happens.
		if (!base.ParseOptionsResponse (response)) {
			return false;
		}
		return true;
	}

	protected override bool ParseDescribeResponse (string response) {

		// SessionState.ParseSdp runs only after the base accepts the DESCRIBE reply.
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
		// Video is included for VideoAndAudio, VideoOnly, VideoaAndAudioAndMetadata and
		// VideoAndMetadata.
		if (SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata) {
			// The video channel alone receives frame start bytes; the other two channels pass null
			// in that slot.
			var videoChannel = new FrameChannelState (System.Convert.ToByte (SessionState.InterleavedRtpChannel), System.Convert.ToByte (SessionState.InterleavedRtcpChannel), SessionState.VideoPayloadType, FrameStartCodes.GetFrameStartBytes (Gardalor.Config.VideoStreamFormats.Mjpeg), false, onVideo, onRaw);
			channels.Add (videoChannel);
			// Config is forwarded only when it exists and has more than 4 bytes: a 4-byte array is
			// skipped, a 5-byte one goes to onVideo flagged true before reading starts.
			if ((SessionState as RtspHeaderParser).ConfigBytes != null && (SessionState as RtspHeaderParser).ConfigBytes.Length > 4) {
				onVideo ((SessionState as RtspHeaderParser).ConfigBytes, true);
			}
		}
		if (SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata) {
			// Convert.ToByte throws on a channel id outside 0..255, stopping setup before the
			// reader is created.
			var audioChannel = new FrameChannelState (System.Convert.ToByte (SessionState.ParsedInterleavedRtpChannel), System.Convert.ToByte (SessionState.ParsedInterleavedRtcpChannel), SessionState.AudioPayloadType, null, false, onAudio, onRaw);
			channels.Add (audioChannel);
		}
		// Metadata comes only with VideoaAndAudioAndMetadata or VideoAndMetadata; AudioOnly, for
		// example, ends with one audio entry.
		if (SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata) {
			var metadataChannel = new FrameChannelState (System.Convert.ToByte (SessionState.ChannelRtpId), System.Convert.ToByte (SessionState.ChannelRtcpId), SessionState.MetadataPayloadType, null, false, onMetadata, onRaw);
			channels.Add (metadataChannel);
		}
		// No matching stream type means no channels, and the method throws instead of starting the
		// reader.
		if (channels.Count > 0) {
			// ReceiveLoop occupies the calling thread, so StartReceiving does not return while it
			// runs.
			var reader = new RtspInterleavedReader7 (socket.GetStream (), socket.GetStream (), channels, SessionState);
			reader.ReceiveLoop (cancellationToken);
		} else {
			throw new System.ApplicationException ("Не удалось запустить прием данных по RTSP");
		}
	}
}
