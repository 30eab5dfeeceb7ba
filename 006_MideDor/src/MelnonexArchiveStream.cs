/*
 * Plays archive recordings over RTSP. The fragments and their media paths are found with
 * MediaFilesFinderApi for the requested range. The path to play is chosen by the current fragment
 * index. The TCP transport is a play request whose npt range is the playback start measured from
 * the current fragment's start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Collections;
using Basic.Protocols.RtspRtp.Rtsp;
using MideDor.DevCon.Melnonex.Cam.Releases._3370;
using MideDor.DevCon.Melnonex.Cam.Archive;
// Joined by use to 003's RTSP archive base, as the built Melnonex ArchiveRtspStream.cs: the stream base =
// ArchiveFrameSourceBase, the play request = RtspPlayRequest (same argument order, named directly, as ArchiveReader is
// another built class), the npt range = IPlayRange.
using MelnonexStreamBase = ArchiveFrameSourceBase;
using ArchiveRtspParameters = RtspConnectionBase;
using ArchiveFilter = IPlayRange;

public class MelnonexArchiveStream: MelnonexStreamBase
{
    private readonly MediaFilesFinderApi _filesFinder;
    /// <summary>
    /// Filled by GetArchiveFragments and indexed by FragmentIndex in GetMediaPath, so
    /// GetArchiveFragments must run first. The fragment list comes from a second search, and
    /// GetMediaPath relies on both searches listing fragments in the same order.
    /// </summary>
    private List<ArchiveFragmentMediaPath> _mediaPaths;
    public MelnonexArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        _filesFinder = new MediaFilesFinderApi(conParams);
        // H264 video, trying TCP first and then HTTP.
        StreamOptions4.VideoFormat = VideoStreamFormats.H264;
        StreamOptions4.ConnectionOrder = RtspProtocolConnectionOrder.FirstTCPThenHTTP;
    }

    protected override string GetMediaPath()
        => _mediaPaths[FragmentIndex].MediaPath;

    /// <summary>
    /// Fixed at 554, the standard RTSP port.
    /// </summary>
    protected override int GetTcpPort() => 554;

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
    {
        _mediaPaths = _filesFinder.FindMediaPaths(from, to);
        return _filesFinder.FindFragments(from, to);
    }

    protected TimeSpan GetTimeOffset() => TimeSpan.Zero;

    protected override TimeSpan GetFrameDuration() => TimeSpan.Zero;

    protected override string GetScale() => "1.000";

    protected override ArchiveRtspParameters CreateTcpTransport(FrameSink frameSink)
    {
        // The playback start is ActualStartTime, and the offset is measured from the current
        // fragment's start time.
        NptPlaybackRange range = new NptPlaybackRange(ActualStartTime, Fragments[FragmentIndex].StartTime);
        return new RtspPlayRequest(frameSink, tcpClientFactory, ActualStartTime, ActualEndTime, ScaleText, null, range);
    }
}

internal class NptPlaybackRange: ArchiveFilter
{
    private readonly DateTime _fragmentStart;
    private readonly DateTime _playbackStart;

    public NptPlaybackRange(DateTime playbackStart, DateTime fragmentStart)
    {
        _fragmentStart = fragmentStart;
        _playbackStart = playbackStart;
    }

    public string FormatRange()
    {
        // Convert.ToInt32 rounds to the nearest whole second, with ties going to the even number.
        // For example, playback at 10:05:30 in a fragment starting at 10:00:00 gives 330 and the
        // open-ended range "npt=330.000-".
        int seconds = Convert.ToInt32((_playbackStart - _fragmentStart).TotalSeconds);
        return string.Format("npt={0}.000-", seconds);
    }
}
