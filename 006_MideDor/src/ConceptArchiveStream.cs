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
using Basic.Protocols.RtspRtp.Network;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
///     Архивный стрим устройства Melnonex.
/// </summary>
public class MelnonexArchiveSubStream : ArchiveSubStreamBase
{
    /// <summary>
    /// Holds the fragments from the last LoadArchiveFragments call; GetMediaPath indexes into it,
    /// so it must be loaded before a fragment is played.
    /// </summary>
    private readonly MelnonexArchiveClient _archiveServiceHelper;
    private List<ArchiveFragmentWithMediaPathAndPort> _archiveFragments;

    public MelnonexArchiveSubStream(
        ConnectionParameters conParams,
        ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        // One client per stream, so the device time zone it lazily fetches is cached for this
        // stream's lifetime only.
        _archiveServiceHelper = new MelnonexArchiveClient(conParams);

        StreamOptions2.SetConnectionOrder(RtspProtocolConnectionOrder.RtspRtp);
    }

    #region overrides

    /// <summary>
    /// Returns the device file path of the current fragment, which is replayed over RTSP instead of
    /// a live path.
    /// </summary>
    protected override string GetMediaPath()
    {
        return _archiveFragments[CurrentFragmentIndex].MediaPath;
    }

    protected override int GetRtspPort()
    {
        return 554;
    }

    /// <summary>
    /// Keeps the typed list for media paths and hands the base class a plain ArchiveFragment copy
    /// of the same items.
    /// </summary>
    protected override List<ArchiveFragment> LoadArchiveFragments(DateTime startTime, DateTime endTime)
    {
        _archiveFragments = _archiveServiceHelper.GetArchiveFragments(startTime, endTime);
        var result = _archiveFragments.Cast<ArchiveFragment>().ToList();
        return result;
    }

    /// <summary>
    /// Zero because fragment times are already converted to UTC by the archive client.
    /// </summary>
    protected override TimeSpan GetTimeOffset()
    {
        return TimeSpan.Zero;
    }

    protected override string GetSpeedText()
    {
        // Invariant culture keeps the decimal point as '.', e.g. 0.5 stays "0.5" on a
        // comma-decimal system.
        return ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
    }

    protected override FragmentSource CreateFragmentSource(StreamRequest request)
    {
        // The range is measured from the start of the current fragment, since playback opens that
        // fragment's own file.
        var rangeSink = new ArchiveRangeSink(RequestStartTime, ArchiveFragments[CurrentFragmentIndex].StartTime);

        var requestInfo = new ConceptArchiveRtspRequestInfo(
            request,
            TcpClientFactory,
            RequestStartTime,
            RequestEndTime,
            SpeedRtpString,
            rangeSink);

        return requestInfo;
    }

    /// <summary>
    /// Playback speeds offered for this stream; only 1, 2 and 4 are listed.
    /// </summary>
    public static readonly double[] SpeedSteps = {1, 2, 4};

    #endregion
}

/// <summary>
/// RTSP sub-stream whose PLAY request carries a Range and a Speed header for archive replay.
/// </summary>
internal class ConceptArchiveRtspRequestInfo : RtspSubStreamBase
{
    public ConceptArchiveRtspRequestInfo(
        StreamRequest request,
        ITcpClientFactory tcpClientFactory,
        DateTime start,
        DateTime end,
        string speedRtpString = "1.000",
        ArchiveTrackSink trackSink = null) : base(
            request,
            tcpClientFactory,
            start,
            end,
            speedRtpString,
            null,
            trackSink)
    { }

    /// <summary>
    /// CSeq is read and then incremented, so each PLAY gets the next sequence number.
    /// </summary>
    protected override string BuildPlayRequest()
    {
        // TrackSink defaults to null in the constructor, so this stream needs a sink passed in or
        // the call fails.
        var rangeStr = TrackSink.GetRangeHeader();
        var result = $"PLAY {RtspSessionInfo.RequestUrl} RTSP/1.0\r\n"
                        + $"CSeq: {RtspSessionInfo.RequestNum++}\r\n"
                        + $"User-Agent: {RtspSessionInfo.RtspAgentString}\r\n"
                        + $"Range: {rangeStr}\r\n"
                        + $"Session: {RtspSessionInfo.SessionId}\r\n"
                        + $"Speed: {SpeedRtpString}\r\n";

        // Если используется аутентификация, то добавляем ее заголовки
        if (AuthenticationType != AuthenticationType.None)
        {
            var recurceptRequestPart = GetAuthenticatedRequestString("PLAY");
            result += recurceptRequestPart;
        }

        // An empty line ends the RTSP header block; without it the server waits for more headers.
        result += "\r\n";

        return result;
    }
}

/// <summary>
/// Builds an open-ended npt range that seeks inside a fragment file to the requested start time.
/// </summary>
internal class ArchiveRangeSink : ArchiveTrackSink
{
    private readonly DateTime _fragmentStartTime;
    private readonly DateTime _startTime;

    public ArchiveRangeSink(DateTime startTime, DateTime fragmentStartTime)
    {
        _fragmentStartTime = fragmentStartTime;
        _startTime = startTime;
    }

    public string GetRangeHeader()
    {
        // Rounded to whole seconds. For example, a request at 10:00:30 inside a fragment starting
        // at 10:00:00 gives "npt=30.000-". A start before the fragment gives a negative value.
        var seconds = Convert.ToInt32((_startTime - _fragmentStartTime).TotalSeconds);
        return $"npt={seconds}.000-";
    }
}

public class ProtectDeviceClient
{
    public ProtectDeviceClient(ConnectionParameters connectionParameters)
    {
        _connectionParameters = connectionParameters;
    }

    /// <summary>
    /// The device counts as active when a request to its root returns any non-empty body.
    /// </summary>
    public bool IsActive()
    {
        var result = CameraCommandSender.ExecuteGetRequest(_httpRequester, _connectionParameters, string.Empty);
        return !string.IsNullOrEmpty(result);
    }

    /// <summary>
    /// Only the LED number is sent; the device decides the resulting state.
    /// </summary>
    public void SetLedState(int led)
    {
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
    /// One requester is shared by all instances.
    /// </summary>
    private static readonly HttpRequester _httpRequester = new HttpRequester(false);
}
