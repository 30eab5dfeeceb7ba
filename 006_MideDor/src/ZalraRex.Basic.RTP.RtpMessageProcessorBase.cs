/// <summary>
/// Abstract base holding the state parsed from RTSP replies: channel ranges, primary and secondary
/// client and server ports, track ids, session id, URLs, audio config, and the requested and
/// detected stream types. Subclasses implement the three abstract parse methods; each takes the
/// reply text and a reset flag and returns bool. Payload types start at 96 and 97 until a parse
/// overwrites them.
/// </summary>
public abstract class RtpMessageProcessorBase {
	public string RtpChannelRange;
	public string RtcpChannelRange;
	public int ClientRtpPort;
	public int ClientRtcpPort;
	public int ServerRtpPort;
	public int ServerRtcpPort;
	public int SecondaryClientRtpPort;
	public int SecondaryClientRtcpPort;
	public int SecondaryServerRtpPort;
	public int SecondaryServerRtcpPort;
	public string VideoTrackId;
	public string AudioTrackId;
	public string SecondaryRtpChannelRange;
	public string SecondaryRtcpChannelRange;
	public string ControlUrl;
	public string SessionId;
	public byte[] AudioConfig;
	public string ContentUrl;
	public MideDor.DevCon.ZalraRex.Basic.RTP.Core.RtspStreamType RequestedStreamType;
	public MideDor.DevCon.ZalraRex.Basic.RTP.Core.RtspStreamType DetectedStreamType;
	public abstract bool ParseMediaDescription(string responseRTPMessage, bool reset);
	public abstract bool ParseSessionResponse(string responseRTPMessage, bool reset);
	public abstract bool ParseTransportHeader(string responseRTPMessage, bool reset);
	public int VideoPayloadType = 96;
	public int AudioPayloadType = 97;

	public RtpMessageProcessorBase()
	{
	}
} // RtpMessageProcessorBase
