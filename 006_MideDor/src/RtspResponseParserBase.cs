public abstract class RtspResponseParserBase
{
	public int VideoPayloadType = 96;

	public string SessionChannelLow;

	public string SessionChannelHigh;

	public int ClientRtpPort;

	public int ClientRtcpPort;

	public int ServerRtpPort;

	public int ServerRtcpPort;

	public int TransportClientRtpPort;

	public int TransportClientRtcpPort;

	public int TransportServerRtpPort;

	public int TransportServerRtcpPort;

	public string VideoTrackId;

	public int AudioPayloadType = 97;

	public string AudioTrackId;

	public string TransportChannelLow;

	public string TransportChannelHigh;

	public string PendingHeader;

	public string SessionId;

	public byte[] AudioConfigData;

	public string ControlUrl;

	// The path's query part ('?' on) and the Content-Base the session addresses its SETUP to (RtspClientBase16 sets
	// both; HasContentBase = a Content-Base was read or set), as RtspSessionState4 holds them.
	public string QueryString;

	public string ContentBase;

	public bool HasContentBase { get { return !string.IsNullOrEmpty(ContentBase); } }

	public MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType DesiredStreamType;

	public MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType StreamType;

	public abstract bool ParseMediaDescription(string description, bool flag);

	public abstract bool ParseTransportHeader(string response, bool flag);

	public abstract bool ParseInterleavedPorts(string response, bool flag);
}
