/// <summary>
/// Opens the RTP session for a camera stream and picks the stream type from the connection
/// parameters. Sound on gives video and audio and sound off gives video only; IsCamMDEnabled adds
/// metadata to either. The type, credentials, address and the base class's transport flags go to an
/// RtpStreamClient, and the result of its Connect is returned. An exception while creating or
/// connecting the client is logged with its full text and returned as false, so callers see both
/// outcomes as the same failure.
/// </summary>
public abstract class ModernCameraSource : TcpRtpCameraStream {
    public ModernCameraSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
    }
    protected override bool OpenRtpConnection() {
        MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType streamType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.None;
        if (conParams.IsSoundOn) {
            streamType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndAudio;
        } else {
            streamType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoOnly;
        }
        if (conParams.IsCamMDEnabled) {
            if (streamType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndAudio) {
                streamType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata;
            } else {
                streamType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndMetadata;
            }
        }
        try {
            rtpSession = new RtpStreamClient(conParams.Login, conParams.Password, streamType, Host, Port, Path, conParams.IsNarrow, enableKeepAlive, useTunnel, enableRtcp, enableAudioRecovery, enableVideoRecovery, conParams.IsIpv6Enabled);
            return rtpSession.Connect();
        } catch (System.Exception e) {
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
            return false;
        }
    }
}
