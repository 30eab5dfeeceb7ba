/*
 * Holds one RTSP track's negotiated state, which the three abstract parse methods fill from server
 * replies: channels as text, client and server port pairs, track and session ids, codec config
 * bytes and stream types. The Setup-prefixed fields keep setup-reply values apart from the plain
 * ones. The payload types stay 96 and 97 until parsing replaces them.
 */
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
public abstract class RtspTrackBase
{
	public string InterleavedRtpChannel = null;
	public string InterleavedRtcpChannel = null;
	public int ClientRtpPort = 0;
	public int ClientRtcpPort = 0;
	public int ServerRtpPort = 0;
	public int ServerRtcpPort = 0;
	public int SetupClientRtpPort = 0;
	public int SetupClientRtcpPort = 0;
	public int SetupServerRtpPort = 0;
	public int SetupServerRtcpPort = 0;
	public string VideoTrackId = null;
	public string AudioTrackId = null;
	public string SetupInterleavedRtpChannel = null;
	public string SetupInterleavedRtcpChannel = null;
	public string ControlUrl;
	public string SessionId;
	public byte[] AudioConfigBytes;
	public string CodecName;
	public RtspStreamType RequestedStreamType;
	public RtspStreamType NegotiatedStreamType;
	public int FrameCounter;
	public int VideoPayloadType = 96;

	public int AudioPayloadType = 97;

	public abstract bool ParseMediaDescription (string response, bool flag);
	public abstract bool ParseSessionTransport (string response, bool flag);
	public abstract bool ParseSetupResponse (string response, bool flag);

	public RtspTrackBase ()
	{
	}
}
