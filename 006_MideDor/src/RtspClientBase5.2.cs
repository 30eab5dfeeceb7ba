/*
 * Holds the shared state of an RTSP client session, the four parse steps that fill it, and a
 * holder for digest authentication values. A derived class implements ParseSdp for the session
 * description and three parsers for Session and Transport header text. The shown subclass writes
 * its results into the public fields here instead of returning them, so callers read the fields
 * after a true return. The payload type defaults stay in place until ParseSdp finds the matching
 * media line.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Timers;

using MideDor.DevCon.Obdalix.Basic.RTP.Core;
using Basic;

public abstract class RtspClientBase5
{
    public string SessionRtpChannel;
    public string SessionRtcpChannel;

    /// <summary>
    /// In the shown subclass ParseSetupResponse fills these, while ParseTransportHeader fills the
    /// unprefixed port fields below; a port missing from the header keeps its previous value.
    /// </summary>
    public int SetupClientRtpPort;
    public int SetupClientRtcpPort;
    public int SetupServerRtpPort;
    public int SetupServerRtcpPort;

    public int ClientRtpPort;
    public int ClientRtcpPort;
    public int ServerRtpPort;
    public int ServerRtcpPort;

    /// <summary>
    /// "trackID=1"
    /// </summary>
    public string VideoTrackControl;

    /// <summary>
    /// "trackID=0"
    /// </summary>
    public string AudioTrackControl;

    /// <summary>
    /// "trackID=1"
    /// </summary>
    public string MetadataTrackControl;

    public string TransportRtpChannel;
    public string TransportRtcpChannel;

    public string InterleavedRtpChannel;
    public string InterleavedRtcpChannel;

    public string SessionId;
    public byte[] AudioDecoderConfig;
    public string ServerName;

    /// <summary>
    /// StreamType is the set of tracks asked for and decides which SDP sections ParseSdp reads;
    /// ResultStreamType is what ParseSdp found, and it always includes video.
    /// </summary>
    public RtspStreamType StreamType;
    public RtspStreamType ResultStreamType;

    public MediaStreamState MediaState;

    public int SessionTimeoutSeconds;

    public bool IsKeepAliveEnabled;

    public int RequestSequence;

    /// <summary>
    /// Defaults used until ParseSdp reads the RTP/AVP payload number of the matching media line; an
    /// absent audio or metadata line leaves them unchanged.
    /// </summary>
    public int VideoPayloadType = 96;
    public int AudioPayloadType = 97;
    public int MetadataPayloadType = 69;

    public int ChannelCount = 1;
    public bool HasVideo = true;
    public bool EnableTrackPrefix = true;
    public DigestChallenge3 Authentication;
    public string FirstChannelId;

    public string ContentBase;

    public string VideoControlUrl = "";

    public string AudioControlUrl = "";
    public string MetadataControlUrl = "";

    public string RequestUri;
    public string AuthorizationHeader;
    public string LastResponse;

    public bool IsAuthRequired;
    public bool IsPlaying;

    public bool ParseAudioConfig = true;

    public string SessionRange;

    //-----------------------------------------------------------------------------
    public abstract bool ParseSdp(string b, bool c);
    //-----------------------------------------------------------------------------
    public abstract bool ParseSetupResponse(string b, bool c);
    //------------------------------------------------------------------------------
    public abstract bool ParseTransportHeader(string b, bool c);
    //------------------------------------------------------------------------------
    public abstract bool ParseTransportChannels(string b, bool c);
}

public class DigestChallenge3
{
    public string Realm;
    public string Nonce;
    public string Method;
    public string Uri;
    public string Qop;
    public string Algorithm;
    public string Response;

    /// <summary>
    /// b is the challenge header text, and c and e are stored as method and URI. Realm and nonce
    /// are read between double quotes. Qop is read only when the text contains "qop" and ends at a
    /// quote or comma, so otherwise it stays null. Algorithm and Response are not set here.
    /// </summary>
    public DigestChallenge3(string b, string c, string e)
    {
        Realm = ConfigParser.ExtractValue(b, "realm=", new char[] { '"' }, new char[] { '"' });
        Nonce = ConfigParser.ExtractValue(b, "nonce=", new char[] { '"' }, new char[] { '"' });
        if (b.Contains("qop"))
        {
            Qop = ConfigParser.ExtractValue(b, "qop=", new char[] { '"' }, new char[] { '"', ',' });
        }

        Method = c;
        Uri = e;
    }
}
