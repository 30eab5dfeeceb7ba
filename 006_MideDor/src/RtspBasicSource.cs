/// <summary>
/// Runs an RTSP session over the base TCP connection, then delivers the interleaved media to caller
/// callbacks. The constructor copies credentials and flags into an RtspResponseParser12 kept in
/// SessionState. Each Parse*Response override first lets the base parser accept the reply, then has
/// SessionState extract SDP, transport or channel data from it. StartReceiving reads the channel
/// ids and payload types held in SessionState, builds one FrameChannelState per media kind in
/// ResolvedStreamType, and runs RtspInterleavedReader7 over the socket stream.
/// </summary>
public class RtspBasicSource : RtspTcpConnection {
	public RtspBasicSource (string login, string password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string host, int port, string path, bool connectionFlag, bool keepAlive, bool metadataValid, bool enabledByDefault, bool extendedMode, bool parseConfigHex, bool transportFlag) : base (login, password, streamType, host, port, path, connectionFlag, transportFlag) {
		// SessionState is shared by the parse overrides and the reader; IsSdpValid starts false
		// and MediaChannels starts at the default TrackReadyState.
		SessionState = new RtspResponseParser12();
		SessionState.IsSdpValid = false;
		SessionState.ProxyAuthenticateHeader = login;
		SessionState.ServerHeader = password;
		SessionState.KeepAliveEnabled = keepAlive;
		SessionState.IsEnabledByDefault = enabledByDefault;
		SessionState.ParseConfigHex = parseConfigHex;
		SessionState.RequestedStreamType = streamType;
		SessionState.IsMetadataValid = metadataValid;
		SessionState.MediaChannels = default (TrackReadyState);
		SessionState.ExtendedMode = extendedMode;
		SessionState.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, Path);
	}

	protected override bool ParseOptionsResponse (string response) {

		// Adds no check of its own, so the result equals the base result.
		if (!base.ParseOptionsResponse (response)) {
			return false;
		}
		return true;
	}

	protected override bool ParseDescribeResponse (string response) {

		// The override short-circuits: a reply the base rejects is never handed to
		// SessionState.ParseSdp.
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
		// Channels follow ResolvedStreamType: VideoAndMetadata, for example, adds the video and
		// metadata entries but no audio.
		if (SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata) {
			// Convert.ToByte throws when a channel id can't be a byte (for example 256), so a bad
			// id fails here before any reading starts.
			var videoChannel = new FrameChannelState (System.Convert.ToByte (SessionState.InterleavedRtpChannel), System.Convert.ToByte (SessionState.InterleavedRtcpChannel), SessionState.VideoPayloadType, null, false, onVideo, onRaw);
			channels.Add (videoChannel);
		}
		if (SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata) {
			var audioChannel = new FrameChannelState (System.Convert.ToByte (SessionState.ParsedInterleavedRtpChannel), System.Convert.ToByte (SessionState.ParsedInterleavedRtcpChannel), SessionState.AudioPayloadType, null, false, onAudio, onRaw);
			channels.Add (audioChannel);
		}
		if (SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata || SessionState.ResolvedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata) {
			var metadataChannel = new FrameChannelState (System.Convert.ToByte (SessionState.ChannelRtpId), System.Convert.ToByte (SessionState.ChannelRtcpId), SessionState.MetadataPayloadType, null, false, onMetadata, onRaw);
			channels.Add (metadataChannel);
		}
		// A resolved type matching none of the three lists leaves the list empty, and the method
		// throws instead of starting a reader.
		if (channels.Count > 0) {
			// ReceiveLoop runs on the caller's thread, so StartReceiving blocks until it returns.
			var reader = new RtspInterleavedReader7 (socket.GetStream (), socket.GetStream (), channels, SessionState);
			reader.ReceiveLoop (cancellationToken);
		} else {
			throw new System.ApplicationException ("Не удалось запустить прием данных по RTSP");
		}
	}
}
