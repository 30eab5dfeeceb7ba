/*
 * Provides the default RTSP port descriptor (554 over TCP), a settings object for one RTSP stream,
 * and an SDP parser for H.264 tracks. The settings constructors first run SetDefaults, then copy
 * the connection values; with sub-stream parameters they also parse the additional query text and
 * finally take the stream format. The parser stores an H264VideoCodec in SetupState when it is
 * built. IsVideoTrack rejects a track by its rtpmap codec name or by payload type 33.
 * TryParseVideoFormat base64-decodes the SPS and PPS from sprop-parameter-sets into that codec.
 */
#pragma warning disable 1591

using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// One shared descriptor is built at type initialization and passes RtspPort for both port
/// arguments, marked as the main port over TCP.
/// </summary>
public static class RtspPortDefaults
{
    public const int RtspPort = 554;

    public static readonly ExternalNetworkPortDescriptor RtspPortDescriptor =
        new ExternalNetworkPortDescriptor(
            RtspPort, RtspPort, "RtspPortName", "RtspPortComment",
            NetworkPortType.Main, ProtocolType.Tcp);
}

public sealed class RtspStreamSettings
{
    /// <summary>
    /// This is set only by SetDefaults or the AudioEncodingFormat setter, so it stays null after
    /// the parameterless constructor until a format is assigned.
    /// </summary>
    string _encoding;

    public GBitOrder BitOrder;

    public string AudioEncodingName
    {
        get { return _encoding; }
    }

    /// <summary>
    /// This is a write-only mapping to a lowercase encoding name, for example G711U becomes "pcmu";
    /// any format not listed yields an empty string.
    /// </summary>
    public EncodingFormats AudioEncodingFormat
    {
        set
        {
            switch (value)
            {
                case EncodingFormats.G711A:
                    _encoding = "pcma";
                    break;
                case EncodingFormats.G711U:
                    _encoding = "pcmu";
                    break;
                case EncodingFormats.G726:
                    _encoding = "726";
                    break;
                case EncodingFormats.GSMAMR:
                    _encoding = "amr";
                    break;
                case EncodingFormats.AAC:
                    _encoding = "mpeg";
                    break;
                case EncodingFormats.G7221:
                    _encoding = "g7221";
                    break;
                default:
                    _encoding = string.Empty;
                    break;
            }
        }
    }

    public string ProductName { get; set; }

    public bool IsAudioRequired { get; set; }

    public int Timeout { get; set; }

    public bool UseKeepAlive { get; set; }

    public bool HasMetadata { get; set; }

    public bool IsInterleaved { get; set; }

    public bool IsSecure { get; set; }

    public int? TimeoutOverride { get; set; }

    public int Port { get; set; }

    public VideoStreamFormats VideoFormat { get; set; }

    public RtspProtocolConnectionOrder ConnectionOrder { get; set; }

    // The reconnect a stream asks for (006 Plugin_.cs's WiseNet archive connector); the built RtspFrameProvider's
    // CameraStreamBase loop reconnects always, so nothing reads it.
    public bool IsAutoReconnectEnabled { get; set; }

    public bool UseVideo { get; set; }

    public bool UseAudio { get; set; }

    public string Login { get; set; }

    public string Password { get; set; }

    public string Host { get; set; }

    public string MediaPath { get; set; }

    public string Range { get; set; }

    public int ChannelNumber { get; set; }

    public bool IsNarrowBandwidth { get; set; }

    public NetworkStreamType StreamType { get; set; }

    public bool IsIpv6Enabled { get; set; }

    public bool PushDeviceChannel { get; set; }

    public Guid ChannelId { get; set; }

    /// <summary>
    /// This is set only through BypassCorruptedVideoPackets or the "usenalunitvalidation" key in
    /// the sub-stream's additional parameters.
    /// </summary>
    public bool UseNalUnitValidation { get; private set; }

    /// <summary>
    /// Video packets whose NAL units fail the check are dropped (the H.264 parser and decoder validate them).
    /// </summary>
    public void BypassCorruptedVideoPackets(bool bypass)
    {
        UseNalUnitValidation = bypass;
    }

    // 006's streams (BrickcomSecondStreamProvider...): the User-Agent header of the RTSP requests (ProductName).
    public void SetUserAgent(string userAgent)
    {
        ProductName = userAgent;
    }

    // 006's Axis streams: the RTSP session timeout (seconds; the keep-alive goes at half of it).
    public void SetTimeout(int seconds)
    {
        Timeout = seconds;
    }

    // 006's Axis streams: the audio encoding (AudioEncodingFormat).
    public void SetEncodingType(EncodingFormats format)
    {
        AudioEncodingFormat = format;
    }

    public int BufferSize { get; set; }

    public string StreamOptions { get; set; }

    /// <summary>
    /// The initializer runs before any constructor body, so this is true even for the parameterless
    /// constructor.
    /// </summary>
    public bool IsRtpStarted { get; set; } = true;

    public bool KeepRequestUrl { get; set; }

    public bool UseRtspTcp { get; set; }

    // 006's generic RTSP stream (AddressRtspFrameProvider): no GET_PARAMETER keep-alive (the RTCP reports keep the
    // session), no RTCP receiver reports.
    public bool DisableRtspKeepAlive { get; set; }

    public bool DisableRtcpReports { get; set; }

    /// <summary>
    /// SetDefaults is skipped here: Timeout is 0, UseVideo and UseAudio are false, and ProductName
    /// is null until the caller sets them.
    /// </summary>
    public RtspStreamSettings()
    {
    }

    public RtspStreamSettings(ConnectionParameters conParams)
    {
        SetDefaults();
        InitFromConParams(conParams);
    }

    /// <summary>
    /// Defaults come first so that the connection values and parsed parameters override them;
    /// VideoFormat is assigned last. A null subParams throws when AdditionalParams is read.
    /// </summary>
    public RtspStreamSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        SetDefaults();
        InitFromConParams(conParams);
        ParseAdditionalParams(subParams.AdditionalParams);
        VideoFormat = subParams.StreamFormat;
    }

    private void SetDefaults()
    {
        // SetTimeout's caller treats this as seconds, so a stream built here uses 15 unless
        // changed.
        Timeout = 15;
        TimeoutOverride = null;
        UseKeepAlive = true;
        HasMetadata = false;
        IsInterleaved = false;
        _encoding = string.Empty;
        ProductName = UrlQueryBuilder.ProductName;
        IsAudioRequired = false;
        BitOrder = default(GBitOrder);
        ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
        VideoFormat = default(VideoStreamFormats);
        UseVideo = true;
        UseAudio = true;
    }

    private void InitFromConParams(ConnectionParameters conParams)
    {
        Login = conParams.Login;
        Password = conParams.Password;
        IsNarrowBandwidth = conParams.IsNarrow;
        IsIpv6Enabled = conParams.IsIpv6Enabled;
        PushDeviceChannel = conParams.PushDeviceChannel;
        ChannelId = conParams.Id;
    }

    /// <summary>
    /// The whole string is lowercased before parsing, so keys match in any case and values come out
    /// lowercase. For example, "Range=npt%3D0-&amp;UseNalUnitValidation=True" gives query["range"]
    /// as "npt=0-", which is stored as "NPT=0-", and "true" parses to true. A value other than true
    /// or false makes bool.Parse throw FormatException. For null or empty input Range is left
    /// unchanged.
    /// </summary>
    private void ParseAdditionalParams(string additionalParams)
    {
        if (string.IsNullOrEmpty(additionalParams))
            return;

        additionalParams = additionalParams.ToLowerInvariant();
        NameValueCollection query = HttpUtility.ParseQueryString(additionalParams);

        Range = query.AllKeys.Contains("range") ? query["range"].ToUpperInvariant() : string.Empty;

        if (query.AllKeys.Contains("usenalunitvalidation"))
            UseNalUnitValidation = bool.Parse(query["usenalunitvalidation"]);
    }
}

public class H264SdpMediaParser : SdpTrackParser
{
    /// <summary>
    /// The patterns match an m= line with optional whitespace around the equals sign; the second
    /// constructor lets the caller replace the video pattern.
    /// </summary>
    public H264SdpMediaParser(bool isIpV6)
        : base("m\\s?=\\s?video", "m\\s?=\\s?audio")
    {
        // TryParseVideoFormat casts SetupState to H264VideoCodec, so it must stay that type.
        SetupState = new H264VideoCodec(isIpV6);
    }

    public H264SdpMediaParser(string mediaPortParser, bool isIpv6)
        : base(mediaPortParser, "m\\s?=\\s?audio")
    {
        SetupState = new H264VideoCodec(isIpv6);
    }

    /// <summary>
    /// A description with no rtpmap match skips the name check. For example, "a=rtpmap:96
    /// H264/90000" gives "H264", which passes, but payload type 33 is still rejected afterwards.
    /// </summary>
    protected override bool IsVideoTrack(string sdpMediaString)
    {
        Match match = RtpmapRegex.Match(sdpMediaString);

        if (match.Success)
        {
            var codecName = match.Groups["codecName"].Value;

            // The codec name must contain "264" (e.g. "H264"), ignoring case; any other name is
            // rejected and logged.
            if (!StringMatcher.Contains(codecName, "264"))
            {
                LogFacade.LogErrorMessage(string.Format("Wrong video format might be chosen. Expected H264, but device returned - {0}", codecName));
                return false;
            }
        }

        // Static payload type 33 is MPEG-2 transport stream in the RTP audio/video profile.
        if (VideoPayloadType == 33)
        {
            LogFacade.LogDebugMessage("Can't play unsupported MPEG2-TS video.");
            return false;
        }

        return true;
    }

    public override bool TryParseVideoFormat(string sdpMediaDescription)
    {
        string register = "";
        string sps = "";
        string pps = "";

        // The text after sprop-parameter-sets is taken using '=' as the start character and '%',
        // '?', space or ';' as stop characters; it holds comma-separated base64 parameter sets.
        register = TextParser.ExtractBetweenChars(
            sdpMediaDescription,
            "sprop-parameter-sets",
            new[] { '=' },
            new[] { '%', '?', ' ', ';' });

        // sps and pps are read only once RTP has started.
        if (IsRtpStarted)
        {
            var parameters = register.Split(',');

            // With a single item, only the SPS is set and pps stays the empty string, which is
            // still passed to DecodeBase64. Items after the second are ignored; for example,
            // "AAA,BBB" gives sps "AAA" and pps "BBB".
            if (parameters.Length < 2)
            {
                sps = parameters[0];
            }
            else
            {
                sps = parameters[0];
                pps = parameters[1];
            }
        }

        // Parameter sets are replaced only when RTP has started and the description carries
        // sprop-parameter-sets, so otherwise the track keeps whatever was set before.
        if (IsRtpStarted && !String.IsNullOrEmpty(register))
        {
            byte[] convertedSps = BitConverterHelper.DecodeBase64(sps);
            byte[] convertedPps = BitConverterHelper.DecodeBase64(pps);

            ((H264VideoCodec)SetupState).ParameterSets = new H264ParameterSets(convertedSps, convertedPps);
        }

        // True is returned in every case, even when no parameter sets were found, so callers
        // cannot detect a missing SPS from the result.
        return true;
    }
}
