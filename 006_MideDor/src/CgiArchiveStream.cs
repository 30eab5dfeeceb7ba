using System;
using System.Collections.Generic;
using System.Globalization;

using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

using Basic;
using Basic.Protocols.RtspRtp.Rtsp;

internal class CgiArchiveStream : ArchiveStreamBase
{
    private readonly ArchiveCgiClient _cgiClient;

    private List<ArchiveFragment> _fragments;
    private ArchiveStrategy _strategy;

    public CgiArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        _cgiClient = new ArchiveCgiClient(conParams);

        StreamOptions4.SetConnectionOrder(RtspProtocolConnectionOrder.OptionsDescribeSetup);
    }

    protected override int GetRtspPort()
    {
        return 554;
    }

    protected override void InitializeArchive()
    {
        if (_cgiClient.IsOldFirmware())
        {
            _strategy = new OldFirmwareArchiveStrategy(ArchiveSubParams, GetArchiveFragments, true);
        }
        else
        {
            _strategy = new CurrentFirmwareArchiveStrategy(ArchiveSubParams, GetArchiveFragments, false);
        }

        CurrentFragmentIndex = 0;

        Scale = GetScale();
        StartTime = _strategy.GetStartTime();
        EndTime = _strategy.GetEndTime();
        Fragments = _strategy.GetArchiveFragments();
        PollInterval = GetPollInterval();

        base.InitializeStream();

        CurrentTime = StartTime;
    }

    protected override string GetMediaPath()
    {
        ArchiveFragment fragment = _fragments[CurrentFragmentIndex];

        DateTime startTime = fragment.StartTime;
        DateTime endTime = fragment.EndTime;

        long fromTime = startTime.ToUnixTime();
        long toTime = endTime.ToUnixTime();

        bool playForward = ArchiveSubParams.Forward == true;
        string path = _strategy.GetPlaybackPath(fromTime, toTime, conParams.ChannelNum, playForward);

        return path;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime beginTime, DateTime endTime)
    {
        _fragments = _cgiClient.GetArchiveFragments(beginTime, endTime);
        return _fragments;
    }

    protected override TimeSpan GetPollInterval()
    {
        return TimeSpan.FromSeconds(1);
    }

    protected override string GetScale()
    {
        if (ArchiveSubParams.Forward == true)
        {
            return ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
        }

        return ArchiveSubParams.Speed <= 1 ? "-1.000" : "-" + ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
    }

    protected override RtspRequest CreateRtspRequest(ArchiveStreamSettings conParams)
    {
        return new ArchiveRtspConnection(conParams, TcpClientFactory, StartTime, EndTime, Scale);
    }
}
