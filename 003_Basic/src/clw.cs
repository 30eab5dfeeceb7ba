/*
 * Holds the RTSP port constants, a settings object for opening an RTSP stream, and an SDP media
 * handler for H.264 video. RtspStreamOptions is filled in a fixed order by its parameterized
 * constructors: built-in defaults first, then credentials and network flags from the connection
 * parameters, then an optional query string from the sub-stream parameters and the stream format.
 * H264SdpVideoMedia gives its base the regex patterns for video and audio media lines. It rejects
 * non-264 codecs and payload type 33, and it turns the sprop-parameter-sets attribute into SPS/PPS
 * bytes that it stores on its H264FormatContext.
 */
using System.Linq;

public static class RtspPorts
{
    public const int RtspPort = 554;

    /// <summary>
    /// Both port arguments are the literal 554, not RtspPort, so editing the constant leaves this
    /// descriptor unchanged.
    /// </summary>
    public static readonly Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor RtspPortDescriptor =
        new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(554, 554, "RtspPortName",
                                                                        "RtspPortComment",
                                                                        Gardalor.IpDevices.NetworkPorts.NetworkPortType.Tcp,
                                                                        System.Net.Sockets.ProtocolType.Tcp);
}
/// <summary>
/// A mutable settings bag: apart from EncodingFormat, every property reads or writes its backing
/// field directly, with no validation.
/// </summary>
public sealed class RtspStreamOptions
{
    private string _codecName;

    /// <summary>
    /// Public field rather than a property; SetDefaults sets it to Msb.
    /// </summary>
    public Gardalor.Frames.Sound.GBitOrder BitOrder;

    private string _profileName;

    private bool _isLegacyMode;

    private int _frameRate;

    private bool _autoReconnect;

    private bool _enableSnapshot;

    private bool _isProxyEnabled;

    private bool _isSecureChannel;

    /// <summary>
    /// Stays null unless a caller assigns it; SetDefaults also resets it to null.
    /// </summary>
    private int? _subStreamIndex;

    private int _bufferSize;

    private Basic.Protocols.RtspRtp.Rtsp.RtspProtocolConnectionOrder _connectionOrder;

    private bool _isTcpAllowed;

    private bool _isUdpAllowed;

    private string _login;

    private string _password;

    private string _realm;

    private string _sessionCookie;

    private string _playRange;

    private int _channelNumber;

    private bool _isNarrowBandwidth;

    private Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType _transportType;

    private bool _isIpv6Enabled;

    private bool _isPushChannel;

    private System.Guid _connectionId;

    private int _sessionNumber;

    public string CodecName
    {
        get
        {
            return _codecName;
        }
    }

    /// <summary>
    /// Write-only. It stores a lowercase codec name that is read back through CodecName, so AAC,
    /// for example, yields "mpeg".
    /// </summary>
    public Basic.Deprecated.EncodingFormats EncodingFormat
    {
        set
        {
            switch (value)
            {
            case Basic.Deprecated.EncodingFormats.G711A:
                _codecName = "pcma";
                break;
            case Basic.Deprecated.EncodingFormats.G711U:
                _codecName = "pcmu";
                break;
            case Basic.Deprecated.EncodingFormats.G726:
                _codecName = "726";
                break;
            case Basic.Deprecated.EncodingFormats.GSMAMR:
                _codecName = "amr";
                break;
            case Basic.Deprecated.EncodingFormats.AAC:
                _codecName = "mpeg";
                break;
            case Basic.Deprecated.EncodingFormats.G7221:
                _codecName = "g7221";
                break;
            // Any format not listed, including values added to the enum later, clears the codec
            // name to an empty string instead of keeping the previous value.
            default:
                _codecName = System.String.Empty;
                break;
            }
        }
    }

    public string ProfileName
    {
        get
        {
            return _profileName;
        }

        set
        {
            _profileName = value;
        }
    }

    public bool IsLegacyMode
    {
        get
        {
            return _isLegacyMode;
        }

        set
        {
            _isLegacyMode = value;
        }
    }

    public int FrameRate
    {
        get
        {
            return _frameRate;
        }

        set
        {
            _frameRate = value;
        }
    }

    public bool AutoReconnect
    {
        get
        {
            return _autoReconnect;
        }

        set
        {
            _autoReconnect = value;
        }
    }

    public bool EnableSnapshot
    {
        get
        {
            return _enableSnapshot;
        }

        set
        {
            _enableSnapshot = value;
        }
    }

    public bool IsProxyEnabled
    {
        get
        {
            return _isProxyEnabled;
        }

        set
        {
            _isProxyEnabled = value;
        }
    }

    public bool IsSecureChannel
    {
        get
        {
            return _isSecureChannel;
        }

        set
        {
            _isSecureChannel = value;
        }
    }

    public int? SubStreamIndex
    {
        get
        {
            return _subStreamIndex;
        }

        set
        {
            _subStreamIndex = value;
        }
    }

    public int BufferSize
    {
        get
        {
            return _bufferSize;
        }

        set
        {
            _bufferSize = value;
        }
    }

    public Gardalor.Config.VideoStreamFormats VideoFormat { get; set; }

    public Basic.Protocols.RtspRtp.Rtsp.RtspProtocolConnectionOrder ConnectionOrder
    {
        get
        {
            return _connectionOrder;
        }

        set
        {
            _connectionOrder = value;
        }
    }

    public bool IsTcpAllowed
    {
        get
        {
            return _isTcpAllowed;
        }

        set
        {
            _isTcpAllowed = value;
        }
    }

    public bool IsUdpAllowed
    {
        get
        {
            return _isUdpAllowed;
        }

        set
        {
            _isUdpAllowed = value;
        }
    }

    public string Login
    {
        get
        {
            return _login;
        }

        set
        {
            _login = value;
        }
    }

    public string Password
    {
        get
        {
            return _password;
        }

        set
        {
            _password = value;
        }
    }

    public string Realm
    {
        get
        {
            return _realm;
        }

        set
        {
            _realm = value;
        }
    }

    public string SessionCookie
    {
        get
        {
            return _sessionCookie;
        }

        set
        {
            _sessionCookie = value;
        }
    }

    public string PlayRange
    {
        get
        {
            return _playRange;
        }

        set
        {
            _playRange = value;
        }
    }

    public int ChannelNumber
    {
        get
        {
            return _channelNumber;
        }

        set
        {
            _channelNumber = value;
        }
    }

    public bool IsNarrowBandwidth
    {
        get
        {
            return _isNarrowBandwidth;
        }

        set
        {
            _isNarrowBandwidth = value;
        }
    }

    public Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType TransportType
    {
        get
        {
            return _transportType;
        }

        set
        {
            _transportType = value;
        }
    }

    public bool IsIpv6Enabled
    {
        get
        {
            return _isIpv6Enabled;
        }

        set
        {
            _isIpv6Enabled = value;
        }
    }

    public bool IsPushChannel
    {
        get
        {
            return _isPushChannel;
        }

        set
        {
            _isPushChannel = value;
        }
    }

    public System.Guid ConnectionId
    {
        get
        {
            return _connectionId;
        }

        set
        {
            _connectionId = value;
        }
    }

    public int SessionNumber
    {
        get
        {
            return _sessionNumber;
        }

        set
        {
            _sessionNumber = value;
        }
    }

    /// <summary>
    /// Skips SetDefaults, so fields keep CLR defaults: FrameRate 0, AutoReconnect, IsTcpAllowed and
    /// IsUdpAllowed false, CodecName and ProfileName null, and ConnectionOrder the enum's zero
    /// value.
    /// </summary>
    public RtspStreamOptions()
    {
    }

    public RtspStreamOptions(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        // SetDefaults and InitFromConParams touch disjoint fields, so values copied from conParams
        // are never overwritten by defaults.
        SetDefaults();
        InitFromConParams(conParams);
    }

    public RtspStreamOptions(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
                             Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
    {
        SetDefaults();
        InitFromConParams(conParams);
        // subParams must be non-null; its AdditionalParams may be null or empty, in which case
        // PlayRange stays null.
        ParseAdditionalParams(subParams.AdditionalParams);
        // Must come after SetDefaults, which sets VideoFormat to None.
        VideoFormat = subParams.StreamFormat;
    }

    private void SetDefaults()
    {
        // Transport defaults combine ConnectionOrder OnlyTCP with both IsTcpAllowed and
        // IsUdpAllowed set to true.
        FrameRate = 15;
        SubStreamIndex = default(int?);
        AutoReconnect = true;
        EnableSnapshot = false;
        IsProxyEnabled = false;
        _codecName = System.String.Empty;
        ProfileName = UrlQueryBuilder.ProductName;
        IsLegacyMode = false;
        BitOrder = Gardalor.Frames.Sound.GBitOrder.Msb;
        ConnectionOrder = Basic.Protocols.RtspRtp.Rtsp.RtspProtocolConnectionOrder.OnlyTCP;
        VideoFormat = Gardalor.Config.VideoStreamFormats.None;
        IsTcpAllowed = true;
        IsUdpAllowed = true;
    }

    private void InitFromConParams(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        // conParams is dereferenced without a check, so a null argument throws
        // NullReferenceException here.
        Login = conParams.Login;
        Password = conParams.Password;
        IsNarrowBandwidth = conParams.IsNarrow;
        IsIpv6Enabled = conParams.IsIpv6Enabled;
        IsPushChannel = conParams.PushDeviceChannel;
        ConnectionId = conParams.Id;
    }

    private void ParseAdditionalParams(string additionalParams)
    {
        if (System.String.IsNullOrEmpty(additionalParams))
        {
            return;
        }

        // Lowercasing the whole string lets the key "range" match in any case, but it also
        // lowercases the value. That is why the value is uppercased again below: "Range=npt=10-"
        // becomes "range=npt=10-", and the query yields "npt=10-", stored as "NPT=10-".
        additionalParams = additionalParams.ToLowerInvariant();
        System.Collections.Specialized.NameValueCollection query = System.Web.HttpUtility.ParseQueryString(additionalParams);

        // When the string is non-empty but has no range key, PlayRange is set to an empty string
        // rather than left null.
        PlayRange = query.AllKeys.Contains("range") ? query["range"].ToUpperInvariant() : System.String.Empty;
    }
}

/// <summary>
/// SDP media handler for H.264 that installs its own H264FormatContext in each constructor.
/// </summary>
public class H264SdpVideoMedia : ChannelSetupContext
{
    /// <summary>
    /// The default video pattern matches "m=video" with optional single spaces around '='; the
    /// audio pattern is the same form for "m=audio".
    /// </summary>
    public H264SdpVideoMedia()
        : base("m\\s?=\\s?video", "m\\s?=\\s?audio")
    {
        FormatContext = new H264FormatContext();
    }

    /// <summary>
    /// Only the video pattern is configurable; the audio pattern stays fixed.
    /// </summary>
    public H264SdpVideoMedia(string videoPattern)
        : base(videoPattern, "m\\s?=\\s?audio")
    {
        FormatContext = new H264FormatContext();
    }

    /// <summary>
    /// The codec test runs only when CodecRegex matches: a codec name without "264" in any case is
    /// rejected, and a description with no codec match passes this test. PayloadType 33, which the
    /// RTP static payload table assigns to MPEG-2 transport streams, is rejected in every case.
    /// </summary>
    protected override bool IsSupportedVideoCodec(string mediaDescription)
    {
        System.Text.RegularExpressions.Match match = CodecRegex.Match(mediaDescription);

        if (match.Success && !StringExtensions.ContainsIgnoreCase(match.Groups["codecName"].Value, "264"))
        {
            return false;
        }

        if (PayloadType == 33)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Always returns true, even when no parameter sets are found or decoding yields nothing.
    /// </summary>
    public override bool ReadFormatParameters(string formatParameters)
    {
        string parameterSets = "";
        string spsText = "";
        string ppsText = "";
        // The attribute value is taken after '=' and is expected to end at '%', '?', a space or
        // ';'; the comma-separated sets inside it are split below.
        parameterSets = SdpAttributeParser.GetAttributeValue(formatParameters, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });

        // If HasFormatParameters is false but the attribute was found, both texts stay empty and
        // the decode calls below receive empty strings.
        if (HasFormatParameters)
        {
            string[] parts = parameterSets.Split(new char[] { ',' });

            // A single entry becomes the SPS with an empty PPS. With "abc,def,ghi", the SPS is
            // "abc", the PPS is "def", and "ghi" is ignored.
            if (parts.Length < 2)
            {
                spsText = parts[0];
            }
            else
            {
                spsText = parts[0];
                ppsText = parts[1];
            }
        }

        // ParameterSets is replaced only when the attribute is non-empty; otherwise any pair
        // already on the format context is kept.
        if (!string.IsNullOrEmpty(parameterSets))
        {
            byte[] sps = Base64Helper.DecodeBase64(spsText);
            byte[] pps = Base64Helper.DecodeBase64(ppsText);
            ((H264FormatContext)FormatContext).ParameterSets =
                new ParameterSetPair(sps, pps);
        }

        return true;
    }
}
