/*
 * Plays a recorder's archive over RTSP on TCP port 554, one stored fragment at a time. ReloadState
 * picks a strategy, which gets fragments through this class's GetArchiveFragments and supplies the
 * actual range. GetMediaPath then builds the playback path for the current fragment.
 * CreateTcpTransport opens the connection with the range and scale prepared in ReloadState.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

using Basic;
using Basic.Protocols.RtspRtp.Rtsp;
using ArchiveStreamBase = ArchiveFrameSourceBase;
using CurrentFirmwareArchiveStrategy = OldFirmwareArchiveStrategy;

internal class CgiArchiveStream : ArchiveStreamBase
{
    private readonly ArchiveCgiClient _cgiClient;

    /// <summary>
    /// Filled only by GetArchiveFragments and read by GetMediaPath, so a fragment search must
    /// happen before a media path is requested.
    /// </summary>
    private List<ArchiveFragment> _fragments;
    private ArchiveStrategy _strategy;

    public CgiArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        _cgiClient = new ArchiveCgiClient(conParams);

        StreamOptions4.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
        // The base this stream was written on set the format; the recorder registers its archive in H.264 only.
        StreamOptions4.VideoFormat = Gardalor.Config.VideoStreamFormats.H264;
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override void ReloadState()
    {
        // Both branches build the same strategy type because of the alias above; they differ only
        // in the firmware flag passed on.
        if (_cgiClient.IsOldFirmware())
        {
            _strategy = new OldFirmwareArchiveStrategy(ArchiveSubParams, GetArchiveFragments, true);
        }
        else
        {
            _strategy = new CurrentFirmwareArchiveStrategy(ArchiveSubParams, GetArchiveFragments, false);
        }

        // Playback restarts from the first fragment whenever the state is reloaded.
        FragmentIndex = 0;

        // ScaleText and the actual range are set here because CreateTcpTransport passes them to
        // the RTSP connection.
        ScaleText = GetScale();
        ActualStartTime = _strategy.GetActualStartTime();
        ActualEndTime = _strategy.GetActualEndTime();
        Fragments = _strategy.GetArchiveFragments();
        FrameDuration = GetFrameDuration();

        CountPastFragments();

        CurrentFrameTime = ActualStartTime;
    }

    protected override string GetMediaPath()
    {
        ArchiveFragment fragment = _fragments[FragmentIndex];

        DateTime startTime = fragment.StartTime;
        DateTime endTime = fragment.EndTime;

        long fromTime = UnixTimeConverter.ToUnixSeconds(startTime);
        long toTime = UnixTimeConverter.ToUnixSeconds(endTime);

        // A null Forward counts as backward playback.
        bool playForward = ArchiveSubParams.Forward == true;
        string path = _strategy.GetPlaybackPath(fromTime, toTime, conParams.ChannelNum, playForward);

        return path;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime beginTime, DateTime endTime)
    {
        _fragments = _cgiClient.FindArchiveFragments(beginTime, endTime);
        return _fragments;
    }

    protected override TimeSpan GetFrameDuration()
    {
        return TimeSpan.FromSeconds(1);
    }

    protected override string GetScale()
    {
        if (ArchiveSubParams.Forward == true)
        {
            return ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
        }

        // Backward speeds get a minus sign, with any speed up to 1 sent as -1.000; e.g. backward
        // speed 4 gives -4, forward speed 4 gives 4.
        return ArchiveSubParams.Speed <= 1 ? "-1.000" : "-" + ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
    }

    protected override RtspConnectionBase CreateTcpTransport(RtspStreamSettings conParams)
    {
        return new ArchiveRtspConnection(conParams, tcpClientFactory, ActualStartTime, ActualEndTime, ScaleText);
    }
}
