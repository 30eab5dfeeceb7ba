using System;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Shared per-session state for an RTSP connection. Subclasses supply the request, response,
/// credential and reconnect steps.
/// </summary>
public abstract class RtspSessionState {
    public string Host;
    public string UserName;
    public int ClientPort;
    public int ReadTimeout;
    public int FrameWidth;
    public int FrameHeight;
    public int Bitrate;
    public int FrameRate;
    public int GopLength;
    public int ChannelCount;
    public string StreamPath;
    public string StreamUrl;
    public string SessionToken;
    public string Cookie;
    public string Nonce;
    public string Realm;
    public string Vendor;
    public string CameraModel;
    public byte[] RawPayload;
    public string Description;
    public MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType PrimaryStreamType;
    public MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType SecondaryStreamType;
    public ProcessingState Context;
    public int ChannelIndex = 0;
    public bool UseRtcp = false;
    public int RetryCount;
    public DigestChallenge11 Challenge = null;
    public string ServerName;
    public string ServerVersion;
    public string ServerUri;
    public string Manufacturer;
    public string FirmwareVersion;
    public bool IsAuthenticated = false;
    public bool IsRealTimeMode = false;
    public string SessionId = null;
    public int SocketTimeout = 0;
    public abstract bool CheckCredentials(string request, bool flag);
    public abstract bool SendRequest(string request, bool flag);
    public abstract bool ReadResponse(string request, bool flag);
    public abstract bool Reconnect(string request, bool flag);
    /// <summary>
    /// Default RTP payload type numbers, used unless the session replaces them.
    /// </summary>
    public int VideoPayloadType = 96;
    public int AudioPayloadType = 97;
    public int ExtraPayloadType = 69;
    public int StreamIndex = 1;
    public bool UseUdp = true;
    public bool UseKeepAlive = true;
    public string ApiVersion = "";
    public string ProxyAddress = "";
    public string ProxyUser = "\r\n";
    public bool UseSecureChannel = true;
    public RtspSessionState() {
    }
}
public class DigestChallenge11 {
    public string Realm;
    public string Nonce;
    public string RequestUri;
    public string Qop;
    public string ClientNonce;
    public string NonceCount;
    /// <summary>
    /// Parses a WWW-Authenticate digest challenge. realm and nonce are read between double quotes.
    /// qop is read only when the challenge mentions it, otherwise Qop stays null.
    /// </summary>
    public DigestChallenge11(string challenge, string requestUri) {
        Realm = StringHelper.GetFieldValue(challenge, "realm=", new char[] {'\"'}, new char[] {'\"'});
        Nonce = StringHelper.GetFieldValue(challenge, "nonce=", new char[] {'\"'}, new char[] {'\"'});
        if (challenge.Contains("qop")) {
            Qop = StringHelper.GetFieldValue(challenge, "qop=", new char[] {'\"'}, new char[] {',', '\"'});
        }
        RequestUri = requestUri;
        // The nonce count starts at 00000001 for the first request answered with this challenge.
        NonceCount = "00000001";
        byte[] first = new byte[16];
        byte[] second = new byte[16];
        byte[] third = new byte[16];
        System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(first);
        System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(second);
        System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(third);
        // Each random int is formatted with "x2", which pads to at least two hex digits, so the
        // client nonce is 6 to 24 characters long. For example, 0x1a gives "1a".
        ClientNonce = BitConverter.ToInt32(first, 0).ToString("x2") + BitConverter.ToInt32(second, 0).ToString("x2") + BitConverter.ToInt32(third, 0).ToString("x2");
    }
}
