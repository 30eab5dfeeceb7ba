/*
 * Two archive providers for the device both list fragments through ArchiveFileFinder.
 * PlaybackStreamProvider also gives its base class the playback request path, port 554, a fragment
 * source and fixed version and time-zone values. MelnonexArchiveProvider only forwards fragment
 * searches. Each instance creates its own finder from the same connection parameters.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO;

class PlaybackStreamProvider : ArchiveFrameProvider
{
    private readonly ArchiveFileFinder _fileFinder;

    public PlaybackStreamProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        _fileFinder = new ArchiveFileFinder(conParams);
        StreamOptions2.VideoFormat = VideoStreamFormats.MacroscopVideoH264;
    }

    protected override string GetRequestPath()
    {
        string startTime = CreateTimePosition(FetchArchiveStartTime.ToLocalTime());
        string endTime = CreateTimePosition(FetchArchiveFinishTime.ToLocalTime());
        // The playback URL keeps the 1-based channel number and maps only 0 to 1, unlike the
        // 0-based channel used by the file finder.
        int channel = (ConParams.ChannelNum == 0 ? 1 : ConParams.ChannelNum);
        string path = "/cam/playback?channel={0}&starttime={1}&endtime={2}";
        string res = string.Format(path, channel, startTime, endTime);
        return res;
    }

    private string CreateTimePosition(DateTime tm)
    {
        // Fields are local time, unpadded and separated by underscores, so a time of 7:08:09 makes
        // the string end in _7_8_9.
        return String.Format("{0}_{1}_{2}_{3}_{4}_{5}", tm.Year, tm.Month, tm.Day, tm.Hour, tm.Minute, tm.Second);
    }

    protected override FragmentSource CreateFragmentSource(StreamRequest request)
    {
        // The session gets the same start and finish values used to build the request path, plus
        // the playback speed; the last argument is passed as null.
        return new PlaybackSessionRequest(request, ArchiveSubParams, FetchArchiveStartTime, FetchArchiveFinishTime, FetchPlaybackSpeed, null);
    }

    protected override int GetPort()
    {
        return 554;
    }

    protected override List<ArchiveFragment> FindArchiveFragments(DateTime startTime, DateTime endTime)
    {
        return _fileFinder.FindArchiveFragments(startTime, endTime);
    }

    protected override TimeSpan GetTimeZoneOffset()
    {
        return TimeSpan.Zero;
    }

    protected override string GetVersion()
    {
        return "1.000";
    }
}

class MelnonexArchiveProvider : ArchiveProviderBase
{
    private readonly ArchiveFileFinder _fileFinder;
    public MelnonexArchiveProvider(ConnectionParameters conParams) : base(conParams)
    {
        _fileFinder = new ArchiveFileFinder(conParams);
    }

    public override List<ArchiveFragment> FindArchiveFragments(DateTime startTime, DateTime endTime)
    {
        return _fileFinder.FindArchiveFragments(startTime, endTime);
    }
}
