/// <summary>
/// Opens the RTP session for a TCP camera source and picks the stream type from the connection
/// parameters. Sound on gives video and audio and sound off gives video only; IsCamMDEnabled adds
/// metadata to either. The type, credentials, address and the base class's transport flags go to a
/// LegacyRtpStreamClient, and the result of its Connect is returned. Any exception from creating or
/// connecting the client reaches the caller.
/// </summary>
public abstract class LegacyCameraSource : TcpStreamSource {
    public LegacyCameraSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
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
        rtpSession = new LegacyRtpStreamClient(conParams.Login, conParams.Password, streamType, Host, Port, Path, conParams.IsNarrow, enableKeepAlive, useTunnel, enableRtcp, enableAudioRecovery, enableVideoRecovery, conParams.IsIpv6Enabled);
        return rtpSession.Connect();
    }
}
