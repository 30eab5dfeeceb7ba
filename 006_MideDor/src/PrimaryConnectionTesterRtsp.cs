/*
 * Tests an RTSP connection by running OPTIONS, DESCRIBE, SETUP for video, audio and the audio back
 * channel, then starting the session, stopping at the first step that fails. Every OPTIONS request
 * carries the ONVIF back-channel Require header. The three SETUP requests are built here,
 * differing only in their ctype query value, and share the CSeq, channel and session state held in
 * RtspSession4.
 */
using System;
using Gardalor.IpDevices.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;

internal class PrimaryConnectionTesterRtsp : ConnectionTesterRtsp
{
    private const string c_require = "Require: www.onvif.org/ver20/backchannel";

    public PrimaryConnectionTesterRtsp(ArchiveStreamSettings settings,
                                       Gardalor.ITcpClientFactory tcpClientFactory)
        : base(settings, tcpClientFactory)
    {
    }

    public override bool Connect()
    {
        try
        {
            Logger.Log("RTSP connection" + Environment.NewLine + "Type: " + GetConnectionTypeName());
            if (!OptionsSendets())
                return false;
            // When CheckForDescribe succeeds, the second OPTIONS is skipped.
            if (!CheckForDescribe() && !OptionsSendets()) // Если камера не отвечает после первого OPTIONS
                return false;

            if (!TryDescribe())
                return false;
            if (!TrySetupVideo())
                return false;
            if (!TrySetupAudio())
                return false;
            if (!TrySetupAudioBack())
                return false;
            return StartSession();
        }
        catch (UnauthorizedException)
        {
            // Rethrown with its stack trace so callers can tell rejected credentials apart from
            // other failures, which are logged and reported as false.
            throw;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Could not connect via RTSP");
            return false;
        }
    }

    protected override string GetOptionsString()
    {
        string optionseStr = base.GetOptionsString();
        optionseStr = StrAddingAfterRequestHeader(optionseStr, c_require);
        return optionseStr;
    }

    protected override string GetVideoSetupString()
    {
        string setupString = SetupStringCreator("video");
        return setupString;
    }

    protected override string GetAudioSetupString()
    {
        string setupString = SetupStringCreator("audio");
        return setupString;
    }

    protected override string GetAudioBackSetupString()
    {
        string setupString = SetupStringCreator("audioback");
        return setupString;
    }

    private string SetupStringCreator(string setupType)
    {
        // Both counters are post-incremented left to right, so each request takes the current
        // CSeq. Each SETUP takes a consecutive channel pair: starting from 0, video gets 0-1,
        // audio 2-3 and the back channel 4-5.
        string setupString = string.Format("SETUP rtsp://{0}:{1}{2}/?ctype={3} RTSP/1.0\r\n",
                                           host, m_port, Path2, setupType) +
                             string.Format("CSeq: {0}\r\n", RtspSession4.Cseq++) +
                             string.Format("User-Agent: {0}\r\n", RtspSession4.UserAgentString) +
                             string.Format("Transport: RTP/AVP/TCP;unicast;interleaved={0}-{1}\r\n\r\n",
                                           RtspSession4.RtpChannelNumber++, RtspSession4.RtpChannelNumber++);

        if (m_authenticationType != AuthenticationType.None)
        {
            string authorizationString = GetAuthorizationString("SETUP");
            setupString = StrAddingAfterRequestHeader(setupString, authorizationString);
        }

        // No Session header is sent until RtspSession4 holds a session id.
        if (string.IsNullOrEmpty(RtspSession4.Session))
            return setupString;

        string sessionString = string.Format("Session: {0}", RtspSession4.Session);
        setupString = StrAddingAfterRequestHeader(setupString, sessionString);
        return setupString;
    }

    /// <summary>
    /// Inserts s as the last header line, before the blank line that ends the headers. For example,
    /// "A\r\nB\r\n\r\n" becomes "A\r\nB\r\nX\r\n\r\n" for s = "X". A null argument, a missing blank
    /// line or one at index 0 leaves str unchanged.
    /// </summary>
    private static string StrAddingAfterRequestHeader(string str, string s)
    {
        if (str == null || s == null)
            return str;

        int headerPlace = str.IndexOf("\r\n\r\n", StringComparison.InvariantCulture);

        if (headerPlace > 0)
            str = str.Insert(headerPlace, "\r\n" + s);

        return str;
    }
}
