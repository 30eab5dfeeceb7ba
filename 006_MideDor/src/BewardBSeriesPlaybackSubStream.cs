using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The Beward cameras' archive playback (BewardDevicePlugin's B series, whose single speed the BK type also lists; the BK's archive is the recorder's DvrArchiveSubStream; the BD's is BDSeriesArchiveSourceManager): the record files the camera lists
/// (BewardArchiveProvider, storagemanagement.cgi) are its fragments, played over the camera's RTSP port
/// (BewardRtspHelper) on its main stream path with the start time asked, as H.264; only normal speed.
/// </summary>
internal class BewardBSeriesPlaybackSubStream : ArchiveFrameSourceBase
{
    public static readonly double[] PlaybackSpeeds = { 1d };

    public BewardBSeriesPlaybackSubStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        // The recorded video is taken as H.264, as the sister ArchivePlaybackStream4 takes its recorder's.
        StreamOptions4.VideoFormat = VideoStreamFormats.H264;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        return new BewardArchiveProvider(ConParams).GetArchiveFragments(startTime, endTime);
    }

    protected override int GetTcpPort()
    {
        return BewardRtspHelper.GetRtspPort(credentials, ConParams.Address);
    }

    protected override string GetMediaPath()
    {
        return BewardRtspHelper.BuildStreamPath(Gardalor.StreamTypes.Main, ConParams.IsMultiChannelServer, ConParams.ChannelNum)
            + "?starttime=" + ActualStartTime.ToString("yyyyMMdd'T'HHmmss");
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
