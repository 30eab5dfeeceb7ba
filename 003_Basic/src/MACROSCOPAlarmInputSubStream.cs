/*
 * Opens an RTSP stream by trying transport types one after another until one connects. OpenStream
 * first lowercases the settings string and applies the RTP block size and keep-alive switches to
 * the shared client. It then reads the media path from the unlowered text and works out the
 * connection order from rtsptransport= or connectionorder=. For each candidate, SetupTransport
 * picks the port and builds the transport. The first one that opens fixes ActiveConnectionType,
 * which CreateEventSource and CreateRtpParser later read to choose between UDP and interleaved
 * handling.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm;
using Basic.Net;
using Basic.Network.Extension;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Sdp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

public abstract class RtspSubstreamBase : RtspFrameProvider
{
    /// <summary>
    /// When true, GetConnectionTypes is told to skip connectionorder=, so only rtsptransport= can
    /// replace ConnectionOrder.
    /// </summary>
    protected bool PreferConnectionOrder;

    /// <summary>
    /// Set only when a transport opens; until then it holds the enum's default value.
    /// </summary>
    private ConnectionType activeConnectionType;

    /// <summary>
    /// Tried front to back by OpenStream, and replaced by a Https-only list when secure connection
    /// is on or by the list parsed from the settings.
    /// </summary>
    protected IEnumerable<ConnectionType> ConnectionOrder = new List<ConnectionType> { ConnectionType.Tcp, ConnectionType.Http, ConnectionType.Udp };

    protected RtspSubstreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected ConnectionType ActiveConnectionType
    {
        get
        {
            return activeConnectionType;
        }

        private set
        {
            activeConnectionType = value;
        }
    }

    /// <summary>
    /// Throws ConnectionException before any connection attempt when the host or media path is
    /// missing, and logs and returns false when no transport opens.
    /// </summary>
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        // Chose RTSP connection method
        if (ConnectionParametersExtensions.IsSecureConnectionEnabled(ConParams))
        {
            // Set before the settings are read; the check further down then refuses to replace it,
            // so a secure stream tries only Https.
            ConnectionOrder = new List<ConnectionType> { ConnectionType.Https };
        }

        // Modify default parameters by additional parameters.
        var additionalParameters = subParams.AdditionalParams;
        var originalAdditionalParameters = additionalParameters;
        if (additionalParameters != null)
        {
            // Lowercasing here is what lets the case-sensitive patterns below
            // ("rtsptransport=", "connectionorder=") match, and ApplyBoolParameter lowercases its
            // keys to match. The media path is read from the original settings so its case is kept.
            additionalParameters = additionalParameters.ToLowerInvariant();
            ApplyAdditionalParameters(additionalParameters);
        }

        // Chose RTSP URI
        client.StreamType = GetStreamType();
        client.Host = IpAddress;
        if (string.IsNullOrEmpty(client.Host))
        {
            throw new Basic.Exceptions.ConnectionException("No IP-address found for connection");
        }

        client.MediaPath = GetMediaPath(originalAdditionalParameters);
        if (client.MediaPath == null)
        {
            throw new Basic.Exceptions.ConnectionException("No RTSP MediaPath found for connection");
        }

        // Chose RTSP connection protocol
        var defaultPriority = GetConnectionTypes(additionalParameters, PreferConnectionOrder);
        if (defaultPriority.Any() && !ConnectionParametersExtensions.IsSecureConnectionEnabled(ConParams))
        {
            // For safe connection always use only Https even if some other default priority were set.
            ConnectionOrder = defaultPriority;
        }

        var isInitializationSuccessfull = false;
        foreach (var conType in ConnectionOrder)
        {
            // SetupTransport assigns a new transport on each pass, and BuildRtpChannels reads the
            // stream info of the one that opened.
            SetupTransport(conType);
            isInitializationSuccessfull = transport.Open();

            if (isInitializationSuccessfull)
            {
                rtpChannels = BuildRtpChannels(transport.CurrentStreamInfo);
                // Recorded only on success, so CreateEventSource and CreateRtpParser see the type
                // of the transport that actually opened.
                ActiveConnectionType = conType;
                break;
            }
        }

        if (!isInitializationSuccessfull)
        {
            DebugLogger.LogErrorMessage("RTSP-Substream", "RTSP Connection using different protocols failed. For more details see DevConDebug.log after enabling \"debug mode\".", false);
        }

        return isInitializationSuccessfull;
    }

    /// <summary>
    /// Falls back to GetDefaultMediaPath when no mediapath="..." is given; a null default then
    /// makes OpenStream throw.
    /// </summary>
    private string GetMediaPath(string additionalParameters)
    {
        var mediaPath = GetDefaultMediaPath();
        string medPath;
        if (TryGetMediaPath(additionalParameters, out medPath))
        {
            mediaPath = medPath;
        }

        return mediaPath;
    }

    /// <summary>
    /// Runs on the lowercased string. The shared keep-alive switch is applied first, so the RTSP
    /// and RTCP keys applied after it win: "rtspuseanykeepalive=false&amp;usertspkeepalive=true"
    /// turns everything off, then turns RTSP keep-alive and UseKeepAlive back on.
    /// </summary>
    private void ApplyAdditionalParameters(string additionalParameters)
    {
        ApplyRtpMediaBlockSize(additionalParameters);

        // ParseQueryString splits on '&', so these keys are found only in '&'-separated pairs,
        // unlike the regex parsers, which search the whole text.
        var dic = HttpUtility.ParseQueryString(additionalParameters);
        ApplyBoolParameter(dic, "RtspUseAnyKeepAlive", SetUseAnyKeepAlive, true);
        ApplyBoolParameter(dic, "UseRtspKeepAlive", SetUseRtspKeepAlive, true);
        ApplyBoolParameter(dic, "UseRtcpKeepAlive", SetUseRtcpKeepAlive, true);

        ApplyBoolParameter(dic, "RtspUseOneConnectionPerRequest", SetUseOneConnectionPerRequest, true);
    }

    private void ApplyRtpMediaBlockSize(string additionalParameters)
    {
        // Example: "rtpmediablocksize=4096" sets 4096. Without a match the client value is left
        // alone; digits too large for an int make TryParse fail, and 0 is written.
        var mediaBlockSizeRegex = new Regex(@"RtpMediaBlockSize=(?<rtpMediaBlockSize>\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        var matchMedisBlockSize = mediaBlockSizeRegex.Match(additionalParameters);
        if (!matchMedisBlockSize.Success)
        {
            return;
        }

        int rtpMediaBlockSize;
        int.TryParse(matchMedisBlockSize.Groups["rtpMediaBlockSize"].Value, out rtpMediaBlockSize);
        client.RtpMediaBlockSize = rtpMediaBlockSize;
    }

    /// <summary>
    /// Must run before transport.Open. The standard port (554 for TCP and UDP, 80 for HTTP, 443 for
    /// HTTPS) is used only as a key into ExternalNetworkPortStorage. If that port is externally
    /// defined, its value is used; otherwise GetDefaultPort decides.
    /// </summary>
    private void SetupTransport(ConnectionType connectionType)
    {
        var rtspPort = 554;

        switch (connectionType)
        {
            case ConnectionType.Tcp:
            case ConnectionType.Udp:
                rtspPort = 554;
                break;
            case ConnectionType.Http:
                rtspPort = 80;
                break;
            case ConnectionType.Https:
                rtspPort = 443;
                break;
        }

        client.Port = conParams.ExternalNetworkPortStorage[rtspPort].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[rtspPort].PortValue : GetDefaultPort(connectionType);
        transport = CreateTransport(client, connectionType);
    }

    /// <summary>
    /// HTTP and HTTPS both use HttpPort, while TCP and UDP use GetTcpPort; subclasses may override
    /// this.
    /// </summary>
    protected virtual int GetDefaultPort(ConnectionType connectionType)
    {
        if (connectionType == ConnectionType.Http || connectionType == ConnectionType.Https)
        {
            return HttpPort;
        }

        return GetTcpPort();
    }

    /// <summary>
    /// With UDP, RTP arrives on separate sockets and needs RtpStreamReceiver; TCP, HTTP and HTTPS
    /// get InterleavedRtspReceiver.
    /// </summary>
    protected override RtspRtpStreamBase CreateEventSource()
    {
        if (ActiveConnectionType == ConnectionType.Udp)
        {
            return ServiceLocator.Resolve<RtpStreamReceiver>(frameSource);
        }

        return ServiceLocator.Resolve<InterleavedRtspReceiver>(frameSource);
    }

    /// <summary>
    /// logFrameDelays switches the parser settings on. For UDP, the transport must be an
    /// RtspUdpSession, and its audio and backchannel RTP and RTCP streams are wired into the
    /// settings. Other transports leave those fields as the base set them.
    /// </summary>
    protected override ParserParameters CreateRtpParser()
    {
        var rtpRequest = (RtpParserSettings)base.CreateRtpParser();
        rtpRequest.IsEnabled = logFrameDelays;

        if (ActiveConnectionType == ConnectionType.Udp)
        {
            var udpChannge = (RtspUdpSession)transport;
            rtpRequest.OutputStream = udpChannge.AudioRtpStream;
            rtpRequest.InputStream2 = udpChannge.AudioRtcpStream;
            rtpRequest.PayloadStream = udpChannge.BackchannelRtpStream;
            rtpRequest.HeaderStream = udpChannge.BackchannelRtcpStream;
        }

        return rtpRequest;
    }

    /// <summary>
    /// Every channel gets OnRawChunkReceived, but only video, audio and metadata channels get a
    /// data handler; other channels keep whatever Context they had.
    /// </summary>
    protected override void ConfigureChannelHandlers(IEnumerable<RtpChannelDescription> channels, SdpTrackParser trackParser)
    {
        foreach (var channel in channels)
        {
            if (channel.ChannelType == Basic.Protocols.RtspRtp.Rtp.RtpChannelType.Video)
            {
                channel.Context = new ByteDataHandler(OnVideoData);
            }
            else if (channel.ChannelType == Basic.Protocols.RtspRtp.Rtp.RtpChannelType.Audio)
            {
                channel.Context = new ByteDataHandler(OnAudioData);
            }
            else if (channel.ChannelType == Basic.Protocols.RtspRtp.Rtp.RtpChannelType.Metadata)
            {
                channel.Context = new ByteDataHandler(OnMetadataData);
            }

            channel.ChunkHandler = OnRawChunkReceived;
        }
    }

    /// <summary>
    /// Example: mediapath="/Live/Ch1" gives "/Live/Ch1" with its case kept, since OpenStream passes
    /// the unlowered text. The lazy match stops at the next quote, and mediapath="" succeeds with
    /// an empty path. On failure, mediaPath is empty and false is returned.
    /// </summary>
    protected internal static bool TryGetMediaPath(string additionalParameters, out string mediaPath)
    {
        mediaPath = string.Empty;
        if (string.IsNullOrEmpty(additionalParameters))
        {
            return false;
        }

        var regMediaPath = new Regex(@"(?<=mediapath="").*?(?="")", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        var matchMapediaPath = regMediaPath.Match(additionalParameters);
        mediaPath = matchMapediaPath.Value;

        return matchMapediaPath.Success;
    }

    /// <summary>
    /// rtsptransport= beats connectionorder=: "rtsptransport=udp&amp;connectionorder=http|tcp"
    /// gives [Udp]. A rtsptransport value that is not a ConnectionType name falls through to
    /// connectionorder=. An empty result tells OpenStream to keep its current order.
    /// </summary>
    protected internal static List<ConnectionType> GetConnectionTypes(string additionalParameters, bool ignoreConnectionOrder)
    {
        var defaultConnectionPriority = new List<ConnectionType>();
        if (string.IsNullOrEmpty(additionalParameters))
        {
            return defaultConnectionPriority;
        }

        ConnectionType connectionType;
        if (TryParseTransport(additionalParameters, out connectionType))
        {
            defaultConnectionPriority.Add(connectionType);
            return defaultConnectionPriority;
        }

        var connectionOrder = ParseConnectionOrder(additionalParameters);
        if (!ignoreConnectionOrder && connectionOrder.Any())
        {
            return connectionOrder;
        }

        return defaultConnectionPriority;
    }

    protected internal static bool TryParseTransport(string additionalParameters, out ConnectionType connectionType)
    {
        connectionType = ConnectionType.Tcp;
        if (string.IsNullOrEmpty(additionalParameters))
        {
            return false;
        }

        // \w+ ends the value at the first non-word character, so "rtsptransport=tcp&x=1" yields
        // "tcp"; Enum.TryParse then ignores case.
        var reg = new Regex(@"(?<=rtsptransport=)\w+");
        var match = reg.Match(additionalParameters);
        if (!match.Success)
        {
            return false;
        }

        return Enum.TryParse(match.Value, true, out connectionType);
    }

    protected internal static List<ConnectionType> ParseConnectionOrder(string additionalParameters)
    {
        var connectionOrder = new List<ConnectionType>();
        if (string.IsNullOrEmpty(additionalParameters))
        {
            return connectionOrder;
        }

        // Each repeat of the group adds a capture, so "connectionorder=http|tcp|http" yields Http,
        // Tcp, Http, which the loop reduces to [Http, Tcp]. The match ends at the first character
        // that is neither a word character nor '|'.
        var reg = new Regex(@"connectionorder=((?<connType>\w+)\|?)+");
        var match = reg.Match(additionalParameters);
        if (!match.Success)
        {
            return connectionOrder;
        }

        foreach (var cont in match.Groups["connType"].Captures.OfType<Capture>().Select(m => m.Value))
        {
            ConnectionType curConnType;
            // Unknown names are skipped, and a repeated name is kept only at its first position.
            if (Enum.TryParse(cont, true, out curConnType) && !connectionOrder.Contains(curConnType))
            {
                connectionOrder.Add(curConnType);
            }
        }

        return connectionOrder;
    }

    /// <summary>
    /// Does nothing when the key is absent, so the client keeps its existing setting; a present key
    /// whose value is not a boolean applies defaultValue.
    /// </summary>
    private static void ApplyBoolParameter(NameValueCollection parameters, string key, Action<bool> apply, bool defaultValue)
    {
        key = key.ToLowerInvariant();
        if (parameters.AllKeys.Contains(key))
        {
            apply(parameters[key].ToBoolOrDefault(defaultValue));
        }
    }

    /// <summary>
    /// One switch for all of them: true enables keep-alive and clears the three Disable flags, and
    /// false sets all three.
    /// </summary>
    private void SetUseAnyKeepAlive(bool value)
    {
        client.UseKeepAlive = value;
        client.DisableRtspKeepAlive = !value;
        client.DisableRtcpKeepAlive = !value;
        client.DisableRtcpReports = !value;
    }

    /// <summary>
    /// True also turns on UseKeepAlive, but false leaves UseKeepAlive as it is and only disables
    /// RTSP keep-alive.
    /// </summary>
    private void SetUseRtspKeepAlive(bool value)
    {
        if (value)
        {
            client.UseKeepAlive = true;
        }

        client.DisableRtspKeepAlive = !value;
    }

    /// <summary>
    /// Works as for RTSP, but the flag also turns RTCP reports on or off.
    /// </summary>
    private void SetUseRtcpKeepAlive(bool value)
    {
        if (value)
        {
            client.UseKeepAlive = true;
        }

        client.DisableRtcpKeepAlive = !value;
        client.DisableRtcpReports = !value;
    }

    private void SetUseOneConnectionPerRequest(bool value)
    {
        client.UseOneConnectionPerRequest = value;
    }
}

internal static class StringExtensions2
{
    /// <summary>
    /// bool.TryParse accepts "true" or "false" in any case, with surrounding white space; anything
    /// else, such as "1", "yes" or null, returns defaultValue.
    /// </summary>
    public static bool ToBoolOrDefault(this string value, bool defaultValue)
    {
        bool result;

        if (bool.TryParse(value, out result))
        {
            return result;
        }

        return defaultValue;
    }
}
