/*
 * Holds the state of an RTSP session in public fields: the address, video size and rates, the RTP
 * and RTCP ports, session and credential strings, SDP text and codec configuration bytes. Sending
 * requests, reading responses and authenticating are left to derived classes.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using MideDor.DevCon.EasyN.Basic.Parser;
using MideDor.DevCon.EasyN.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspClientBase6
{
    public string Url;
    public string Path;

    public int VideoWidth;
    public int VideoHeight;

    public int FrameRate;
    public int ChannelCount;
    public int SampleRate;
    public int RtpPort;

    /// <summary>
    /// Only the three payload type numbers start preset, at 96, 97 and 100; every other field stays
    /// zero or null until assigned.
    /// </summary>
    public int DefaultPayloadType = 96;
    public int AlternatePayloadType = 97;
    public int MetadataPayloadType = 100;
    public int RtcpPort;
    public int TrackId;

    public string SessionId;
    public string UserName;
    public string Password;
    public string Transport;
    public string ContentBase;
    public string Codec;
    public string Sdp;
    public string RequestUrl;
    public string Server;

    public byte[] ConfigBytes;

    public string Description;

    public RtspStreamType PrimaryStreamType;
    public RtspStreamType SecondaryStreamType;

    /// <summary>
    /// Each operation reports its outcome as a bool.
    /// </summary>
    public abstract bool TrySendRequest(string value, bool flag);
    public abstract bool TryReadResponse(string value, bool flag);
    public abstract bool TryAuthenticate(string value, bool flag);
}
