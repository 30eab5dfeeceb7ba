/*
 * Plays back recorded H.264 video from the device over RTSP on TCP port 554. The overrides feed
 * ArchiveFrameSourceBase with what it needs: a playback path built from the actual start and end
 * times in local time, the PLAY request builder, the port, a normal 1.000 scale, and fragment
 * lookup through a MediaFileFinder.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;
using System.Net.Sockets;
using Gardalor.IpDevices.Storage.Archive;
using Basic.Protocols.RtspRtp.Rtsp;

internal class DvrArchiveSubStream : ArchiveFrameSourceBase
{
    private readonly MediaFileFinder _mediaFileFinder;

    public DvrArchiveSubStream(ConnectionParameters conParams,
          ArchiveSubStreamParameters archiveSubParams)
          : base(conParams, archiveSubParams)
    {
        _mediaFileFinder = new MediaFileFinder(conParams);
        StreamOptions4.VideoFormat = Gardalor.Config.VideoStreamFormats.H264;
    }

    protected override string GetMediaPath()
    {
        string uriAsStringStartTimeLocal =
              FormatUriDateTime(ActualStartTime.ToLocalTime());
        string uriAsStringEndTimeLocal =
              FormatUriDateTime(ActualEndTime.ToLocalTime());
        // A channel number of 0 is sent as channel 1, and other values go into the path unchanged.
        // The PTZ requests, by contrast, subtract one.
        int channelNum = ConParams.ChannelNum == 0 ? 1 : ConParams.ChannelNum;
        string path =
              $"/cam/playback?channel={channelNum}&starttime={uriAsStringStartTimeLocal}&endtime={uriAsStringEndTimeLocal}";
        return path;
    }

    private string FormatUriDateTime(DateTime datetime)
    {
        // Fields are not zero padded and are joined by underscores, so 5 March 2021 09:07:03
        // becomes 2021_3_5_9_7_3.
        return $"{datetime.Year}_{datetime.Month}_{datetime.Day}" +
                 $"_{datetime.Hour}_{datetime.Minute}_{datetime.Second}";
    }

    protected override RtspConnectionBase CreateTcpTransport(ArchiveStreamSettings settings)
    {
        // Passes the same actual start and end times that GetMediaPath puts in the path.
        return new RtspPlayRequest2(settings, tcpClientFactory, ActualStartTime, ActualEndTime);
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        return _mediaFileFinder.FindArchiveFragments(startTime, endTime);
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
        return "1.000";
    }
}
