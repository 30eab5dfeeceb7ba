/*
 * Plays recorded video from the device archive over RTSP and wraps a few HTTP commands for another
 * device. MelnonexArchiveSubStream asks MelnonexArchiveClient for the fragments in a time span and
 * keeps them with their media paths. For the current fragment it builds a
 * ConceptArchiveRtspRequestInfo, whose PLAY request carries an ArchiveRangeSink offset into that
 * fragment. ProtectDeviceClient sends plain GET requests through one HttpRequester shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gardalor;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.Storage.Archive;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
///     Архивный стрим устройства Melnonex.
/// </summary>
public class MelnonexArchiveSubStream : ArchiveFrameSourceBase
{
    private readonly MelnonexArchiveClient _archiveServiceHelper;
    /// <summary>
    /// Set by GetArchiveFragments and read by GetMediaPath. It stays null until the first fragment
    /// search, so GetMediaPath must not run before that.
    /// </summary>
    private List<ArchiveFragmentWithMediaPathAndPort> _archiveFragments;

    public MelnonexArchiveSubStream(
        ConnectionParameters conParams,
        ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        _archiveServiceHelper = new MelnonexArchiveClient(conParams);

        // RTSP runs over TCP only and the stream is read as H.264; GetTcpPort fixes the port at
        // 554.
        client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
        client.VideoFormat = Gardalor.Config.VideoStreamFormats.H264;
    }

    #region overrides

    protected override string GetMediaPath()
    {
        // FragmentIndex picks from the list kept by GetArchiveFragments. The list handed to the
        // base holds the same objects in the same order.
        return _archiveFragments[FragmentIndex].MediaPath;
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        // On any failure the client logs the error and returns an empty list, so a failed search
        // yields no fragments rather than an exception.
        _archiveFragments = _archiveServiceHelper.GetArchiveFragments(startTime, endTime);
        var result = _archiveFragments.Cast<ArchiveFragment>().ToList();
        return result;
    }

    protected TimeSpan GetTimeOffset()
    {
        return TimeSpan.Zero;
    }

    protected override TimeSpan GetFrameDuration()
    {
        return TimeSpan.Zero;
    }

    protected override string GetScale()
    {
        // Invariant culture keeps '.' as the decimal mark whatever the machine's culture, e.g. a
        // speed of 0.5 gives "0.5".
        return ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
    }

    protected override RtspConnectionBase CreateTcpTransport(RtspStreamSettings request)
    {
        // The range is the start time's offset within the current fragment, not a clock time.
        // Starting at 10:05:30 inside a fragment that begins at 10:00:00 gives "npt=330.000-".
        var rangeSink = new ArchiveRangeSink(ActualStartTime, Fragments[FragmentIndex].StartTime);

        var requestInfo = new ConceptArchiveRtspRequestInfo(
            request,
            tcpClientFactory,
            ActualStartTime,
            ActualEndTime,
            ScaleText,
            rangeSink);

        return requestInfo;
    }

    public static readonly double[] SpeedSteps = {1, 2, 4};

    #endregion
}

/// <summary>
/// PLAY request whose Range header comes from the given IPlayRange; null is passed for the base
/// argument between the speed text and the sink.
/// </summary>
internal class ConceptArchiveRtspRequestInfo : RtspPlayRequest
{
    public ConceptArchiveRtspRequestInfo(
        RtspStreamSettings request,
        ITcpClientFactory tcpClientFactory,
        DateTime start,
        DateTime end,
        string speedRtpString = "1.000",
        IPlayRange trackSink = null) : base(
            request,
            tcpClientFactory,
            start,
            end,
            speedRtpString,
            null,
            trackSink)
    { }

    protected override string BuildPlayRequest()
    {
        // Without a sink passed in, the range is the clock range of the start and end times.
        var rangeStr = Range.FormatRange();
        // The request line uses StreamInfo.LastSdpResponse as its target. CSeq takes the current
        // StreamInfo.ChannelCount and then increments it, so each built request gets the next
        // number.
        var result = $"PLAY {StreamInfo.LastSdpResponse} RTSP/1.0\r\n"
                        + $"CSeq: {StreamInfo.ChannelCount++}\r\n"
                        + $"User-Agent: {StreamInfo.ServerName}\r\n"
                        + $"Range: {rangeStr}\r\n"
                        + $"Session: {StreamInfo.SessionId}\r\n"
                        + $"Speed: {ScaleText}\r\n";

        // Если используется аутентификация, то добавляем ее заголовки
        if (AuthType != AuthenticationType.None)
        {
            // The authorization text is built for the PLAY method and appended before the closing
            // blank line.
            var recurceptRequestPart = BuildAuthorizationHeader("PLAY");
            result += recurceptRequestPart;
        }

        // The empty line ends the RTSP header block; without it the server would keep waiting for
        // more headers.
        result += "\r\n";

        return result;
    }
}

/// <summary>
/// Formats the RTSP Range as an open-ended normal-play-time offset from the fragment start.
/// </summary>
internal class ArchiveRangeSink : IPlayRange
{
    private readonly DateTime _fragmentStartTime;
    private readonly DateTime _startTime;

    public ArchiveRangeSink(DateTime startTime, DateTime fragmentStartTime)
    {
        _fragmentStartTime = fragmentStartTime;
        _startTime = startTime;
    }

    public string FormatRange()
    {
        // Convert.ToInt32 rounds to the nearest second, with halves going to even: 330.6 s gives
        // 331 and 2.5 s gives 2. A start before the fragment gives a negative value such as
        // "npt=-10.000-".
        var seconds = Convert.ToInt32((_startTime - _fragmentStartTime).TotalSeconds);
        return $"npt={seconds}.000-";
    }
}

/// <summary>
/// Sends GET commands to the device; every call goes through the static _httpRequester.
/// </summary>
public class ProtectDeviceClient
{
    public ProtectDeviceClient(ConnectionParameters connectionParameters)
    {
        _connectionParameters = connectionParameters;
    }

    public bool IsActive()
    {
        // An empty path requests the device root, and any non-empty reply counts as active.
        var result = CameraCommandSender.ExecuteGetRequest(_httpRequester, _connectionParameters, string.Empty);
        return !string.IsNullOrEmpty(result);
    }

    public void SetLedState(int led)
    {
        // The LED number goes straight into the query, e.g. 2 gives /protect/leds.cgi?led=2.
        string command = String.Format("/protect/leds.cgi?led={0}", led);
        CameraCommandSender.ExecuteGetRequest(_httpRequester, _connectionParameters, command);
    }

    public string GetStatusXml()
    {
        var result = CameraCommandSender.ExecuteGetRequest(_httpRequester, _connectionParameters, "/protect/status.xml");
        return result;
    }

    private readonly ConnectionParameters _connectionParameters;
    /// <summary>
    /// Because it is static, one requester serves every instance.
    /// </summary>
    private static readonly HttpRequester _httpRequester = new HttpRequester(false);
}
