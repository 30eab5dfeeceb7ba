/*
 * Plays a device's recorded video over RTSP, one archive fragment at a time, on top of
 * ArchiveFrameSourceBase. GetArchiveFragments asks MelnonexArchiveClient for the fragments in a
 * time range and keeps the list with media paths. GetMediaPath later indexes that list by
 * FragmentIndex to choose the stream to describe. The constructor fixes the stream to MPEG-4 over
 * TCP only. CreateTcpTransport builds each play request from the actual start and end times, the
 * scale text and the start time of the current fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Storage.Archive;
using Basic.Protocols.RtspRtp.Rtsp;
using NptTimeOffset = ArchiveRangeSink;
using ArchiveFrameRequest = RtspPlayRequest;

public class ArchiveRtspStream : ArchiveFrameSourceBase
{
    private readonly MelnonexArchiveClient _mediaFileFinder;
    /// <summary>
    /// Filled by GetArchiveFragments and read by GetMediaPath, so it stays null until a fragment
    /// search has run.
    /// </summary>
    private List<ArchiveFragmentWithMediaPathAndPort> _fragmentsWithMediaPath;

    public ArchiveRtspStream( ConnectionParameters conParams,
                              ArchiveSubStreamParameters
                                  archiveSubParams )
        : base( conParams, archiveSubParams )
    {
        _mediaFileFinder = new
            MelnonexArchiveClient( conParams );

        // Both settings are fixed here for every archive stream: MPEG-4 video, and RTSP carried
        // over TCP only.
        client.VideoFormat = VideoStreamFormats.Mpeg4;
        client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
    }

    /// <summary>
    /// Получить путь к RTP-сообщению <c>DESCRIBE</c> 
    /// при запросе видеопотока архива с текущей позиции.
    /// </summary>
    /// <returns>Путь к RTP-сообщению <c>DESCRIBE</c>.</returns>
    protected override string GetMediaPath()
    {
        // FragmentIndex must fall within the list stored by the last GetArchiveFragments call,
        // otherwise the indexer throws ArgumentOutOfRangeException.
        return _fragmentsWithMediaPath
            [ FragmentIndex ].MediaPath;
    }

    /// <summary>
    /// Получить номер порта по-умолчанию.
    /// </summary>
    /// <returns>Номер порта по-умолчанию.</returns>
    protected override int GetTcpPort()
    {
        // 554 is the standard RTSP port.
        return 554;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(
        DateTime start, DateTime end )
    {
        // The list with media paths is kept for GetMediaPath. The returned list comes from a
        // second search over the same range, cast to ArchiveFragment.
        _fragmentsWithMediaPath = _mediaFileFinder.
            GetArchiveFragments( start, end );

        var fragments = _mediaFileFinder.GetArchiveFragments(start, end).Cast<ArchiveFragment>().ToList();
        return fragments;
    }

    /// <summary>
    /// Получить смещение времени фрагмента видео.
    /// </summary>
    /// <returns>Смещение времени фрагмента видео.</returns>
    protected TimeSpan GetTimeOffset()
    {
        return TimeSpan.Zero;
    }

    /// <summary>
    /// Получить скорость воспроизведения архива.
    /// </summary>
    /// <returns>Скорость воспроизведения архива.</returns>
    protected override string GetScale()
    {
        // A scale of 1.000 asks for playback at normal speed.
        return "1.000";
    }

    protected override TimeSpan GetFrameDuration()
    {
        return TimeSpan.Zero;
    }

    protected override RtspConnectionBase
        CreateTcpTransport(
        RtspStreamSettings parameters )
    {
        // Pairs the session's actual start time with the start time of the fragment now being
        // played, and passes the pair into the play request.
        NptTimeOffset info =
            new NptTimeOffset(
                              ActualStartTime,
                              Fragments
                                  [
                                    FragmentIndex ].
                                  StartTime );

        return
            new ArchiveFrameRequest( parameters,
                                     tcpClientFactory,
                                     ActualStartTime,
                                     ActualEndTime,
                                     ScaleText,
                                     null, info );
    }
}
