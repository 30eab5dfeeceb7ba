/*
 * Plays a recorded time range from the camera over RTSP and stamps each video frame with a time
 * read from the raw stream. VivotekArchiveStream fills in its base's hooks: it builds the mod.sdp
 * path from the UTC range, lists fragments through VivotekArchiveProvider, and creates a
 * VivotekRtpCycle whose PLAY request carries the speed. Each raw chunk overwrites
 * CurrentFrameTime, and each frame takes whatever value it holds at that moment.
 */
using System;
using System.Globalization;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
// The out RTSP archive base and its request are the built ones doing that work, as in PsiaArchiveStream.cs (README).
using ArchiveStreamBase = ArchiveFrameSourceBase;
using RtspRequestBase = RtspPlayRequest;
using CgiQueryParameters = IPlayRange;

public class VivotekArchiveStream : ArchiveStreamBase
{
    public static readonly double[] SpeedSteps = { 0.2, 0.5, 1, 2, 4 };

    private readonly VivotekArchiveProvider _archiveProvider;
    private readonly RateLimitedLogger _errorLogger = new RateLimitedLogger(60000, false);

    public VivotekArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        // The provider reuses the stream's connection parameters, so fragment lists come from the
        // same camera.
        _archiveProvider = new VivotekArchiveProvider(conParams);
        StreamOptions4.SetUserAgent("RTPExPlayer");
        // The archive's video format, which its RTSP archive base chose and nothing here names: H.264 (as PsiaArchiveStream sets it).
        StreamOptions4.VideoFormat = Gardalor.Config.VideoStreamFormats.H264;
    }

    protected override bool OpenStream(CancellationToken ct)
    {
        // Secure connections are refused before the base opens anything. The refusal goes to
        // _errorLogger and false is returned.
        if (ConnectionHelper.IsSecureConnectionEnabled(conParams))
        {
            _errorLogger.ThrottledInfo("Vivotek archive video", "Secure connection for the Vivotek archive video not supported.", false);
            return false;
        }
        return base.OpenStream(ct);
    }

    protected override RtspConnectionBase CreateTcpTransport(ArchiveStreamSettings settings)
    {
        // ScaleText goes in as the speed text, and no query parameters are passed.
        return new VivotekRtpCycle(settings, tcpClientFactory, ActualStartTime, ActualEndTime, ScaleText, null);
    }

    protected override string GetMediaPath()
    {
        // ToUniversalTime converts Local and Unspecified values from local time and leaves Utc
        // values unchanged. The pattern gives 8 date digits, an underscore, 6 time digits and
        // milliseconds.
        string strUtcBeginTime = ActualStartTime.ToUniversalTime().ToString("yyyyMMdd_HHmmss.fff");
        string strUtcEndTime = ActualEndTime.ToUniversalTime().ToString("yyyyMMdd_HHmmss.fff");
        string result = $"/mod.sdp?stime={strUtcBeginTime}&etime={strUtcEndTime}";
        return result;
    }

    protected override System.Collections.Generic.List<ArchiveFragment> GetArchiveFragments(DateTime utcBeginTime, DateTime utcEndTime)
    {
        var result = _archiveProvider.GetArchiveFragments(utcBeginTime, utcEndTime);
        return result;
    }

    protected override TimeSpan GetFrameDuration()
    {
        return TimeSpan.FromSeconds(1);
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override string GetScale()
    {
        // Invariant culture keeps the decimal point a dot, so a speed of 0.5 is sent as 0.5 rather
        // than 0,5 on some locales.
        string speed = ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
        return speed; 
    }

    protected override void OnRawChunkReceived(ByteDataChunk chunk)
    {
        CurrentFrameTime = VivotekChunkTimeParser.ParseTimestamp(chunk);
    }

    protected override void OnFrameReceived(Gardalor.Frames.Video.RawVideoFrame frame)
    {
        // Frames within FrameDuration of ActualEndTime set eventSource.IsActive; the frame is
        // still stamped and pushed.
        if (CurrentFrameTime.Add(FrameDuration) >= ActualEndTime)
        {
            eventSource.IsActive = true;
        }

        frame.TimeStamp = CurrentFrameTime;
        PushFrame(frame);
    }
}

public class VivotekRtpCycle : RtspRequestBase
{

    public VivotekRtpCycle(ArchiveStreamSettings settings, Gardalor.ITcpClientFactory clientFactory, DateTime beginTime, DateTime endTime, string speed = "1.000", CgiQueryParameters queryParameters = null)
        :base(settings, clientFactory, beginTime, endTime, speed, null, queryParameters)
    {
    }

    protected override string BuildPlayRequest()
    {
        var nptTime = Range.FormatRange();

        // CSeq reads ChannelCount and post-increments it, so each built request takes the next
        // number.
        string request = $"PLAY {StreamInfo.LastSdpResponse} RTSP/1.0\r\n" +
                         $"CSeq: {StreamInfo.ChannelCount++}\r\n" +
                         $"User-Agent: {StreamInfo.ServerName}\r\n" +
                         $"Range: {nptTime}\r\n" +
                         $"Session: {StreamInfo.SessionId}\r\n" +
                         $"Speed: {ScaleText}\r\n";

        if (AuthType != Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.None)
        {
            string authHeader = BuildAuthorizationHeader("PLAY");
            request += authHeader;
        }

        // The final CRLF adds the empty line that ends an RTSP request's headers.
        request += "\r\n";
        return request;
    }
}
