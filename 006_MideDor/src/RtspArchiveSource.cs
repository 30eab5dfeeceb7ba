/*
 * Configures RTSP replay of a camera's recorded archive by supplying the port, media path,
 * fragment search and session creation to ReplayStreamBase through overrides. The media path is
 * requested from the camera, with a fixed fallback. Fragments come from ArchiveHelper's
 * time-zone-corrected search, and each session carries a UTC clock range query.
 */
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using Basic.Protocols.RtspRtp.Rtsp;

public class RtspArchiveSource : ReplayStreamBase
{
    /// <summary>
    /// Fallback used when the camera's RecordStream reply yields no path.
    /// </summary>
    private const string _mediaPath = @"/media/record1";

    public RtspArchiveSource(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        // Set before any camera query; CreateStream later assigns the queried main stream format
        // to each request.
        subParams.VideoFormat = VideoStreamFormats.MPEG4;
    }

    protected override int GetRtspPort()
    {
        return 554;
    }

    protected override string GetMediaPath()
    {
        string mediaPath;
        if (ArchiveHelper.TryGetMediaPath(conParams, out mediaPath))
        {
            return mediaPath;
        }

        Logger.Warn(@"Не удалось получить получить медиа путь с камеры. Попытка подключиться по пути /media/record1");
        // The fallback is returned after the warning, so connection is still attempted rather than
        // failing here.
        return _mediaPath;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime startDateTimeUtc, DateTime endDateTimeUtc)
    {
        return ArchiveHelper.GetArchiveFragmentsWithTimeZoneOffset(ConParams, startDateTimeUtc, endDateTimeUtc);
    }

    protected override TimeSpan GetClockPrecision()
    {
        // One second matches the whole-second Begin and End fields that the fragment search
        // parses.
        return TimeSpan.FromSeconds(1.0);
    }

    protected override string GetProtocolVersion()
    {
        return @"1.000000";
    }

    protected override ArchiveStreamClient CreateStream(ArchiveRequest rtspUri)
    {
        // Queried on each stream creation, so a changed main stream format is picked up by the
        // next session.
        VideoStreamFormats videoFormat = ArchiveHelper.GetArchiveVideoFormat(ConParams);

        var clockRangeQuery = new ClockRangeQuery(BeginTimeUtc, EndTimeUtc);
        rtspUri.VideoFormat = videoFormat;
        var rtspClient = new RtspStreamSession(rtspUri, Username, BeginTimeUtc, EndTimeUtc, Password, null,
                                               clockRangeQuery);
        return rtspClient;
    }

    protected override NetworkStreamType GetNetworkStreamType()
    {
        return NetworkStreamType.Archive;
    }
}
