/*
 * Shared RTSP session state that subclasses fill by parsing server replies. The SDP parse sets the
 * payload, track and codec configuration fields, while the SETUP and transport parses each write
 * their own group of channel and port fields.
 */
using MideDor.DevCon.J2000.Basic.RTP.Core;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;

public abstract class RtspSessionState5
{
    /// <summary>
    /// These payload defaults stay in effect when a parse finds no number; the MPEG-4 parse keeps
    /// 97 whenever no audio payload appears.
    /// </summary>
    public int VideoPayloadNumber = 96;
    public int AudioPayloadNumber = 97;
    public int InitialSequence = 1;
    public string SetupInterleavedStart;
    public string SetupInterleavedEnd;
    public int SetupClientRtpPort;
    public int SetupClientRtcpPort;
    public int SetupServerRtpPort;
    public int SetupServerRtcpPort;
    public int TransportClientRtpPort2;
    public int TransportClientRtcpPort2;
    public int TransportServerRtpPort2;
    public int TransportServerRtcpPort2;
    public string VideoTrackId;
    public string AudioTrackId2;
    public string TransportInterleavedStart;
    public string TransportInterleavedEnd;
    public string SessionId3;
    public byte[] AudioSpecificConfig;
    public string ReservedText;
    /// <summary>
    /// The SDP parse reads RequestedStreamType to decide whether to look for audio, and writes the
    /// outcome to StreamType.
    /// </summary>
    public RtspStreamType RequestedStreamType;
    public RtspStreamType StreamType;
    public int SessionTimeout2;
    public bool IsEnabled = true;
    public bool IsSetupComplete;
    public int CSeq;
    public DigestChallenge10 Challenge;
    public string VideoPayloadType;
    public string ContentBase2;
    public string SpareText1;
    public string SpareText2;
    public bool IsFirstFlag;
    public bool IsReady = true;
    public bool IsSecondFlag;
    public string SpareNote;
    /// <summary>
    /// True once a non-empty Content-Base has been stored.
    /// </summary>
    public bool HasContentBase { get { return !string.IsNullOrEmpty(ContentBase2); } }

    public abstract bool ParseSdp(string reply, bool flag);
    public abstract bool ParseSetupResponse(string reply, bool flag);
    public abstract bool ParseTransport(string reply, bool flag);
}
