using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Storage.Archive;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// Plays archive fragments over RTSP. The media path is taken from the fragment at the current
/// index.
/// </summary>
public class ArchiveRtspStream : ArchiveStreamBase2
{
    private readonly MediaFileFinder _mediaFileFinder;
    private List<ArchiveFragmentWithMediaPathAndPort> _fragmentsWithMediaPath;

    public ArchiveRtspStream( ConnectionParameters conParams,
                              ArchiveSubStreamParameters
                                  archiveSubParams )
        : base( conParams, archiveSubParams )
    {
        _mediaFileFinder = new
            MediaFileFinder( conParams );

        // Streams are MPEG, with RTP carried inline over the TCP RTSP connection.
        FeatureFlags.VideoFormat = VideoStreamFormats.Mpeg;
        FeatureFlags._v5xlmnJvtDOXYOZTWIy7j5FR4Mc( RtspProtocolConnectionOrder.TcpInline );
    }

    /// <summary>
    /// Получить путь к RTP-сообщению <c>DESCRIBE</c> 
    /// при запросе видеопотока архива с текущей позиции.
    /// </summary>
    /// <returns>Путь к RTP-сообщению <c>DESCRIBE</c>.</returns>
    protected override string GetMediaPath()
    {
        // Requires that a search has already filled _fragmentsWithMediaPath. Otherwise this
        // throws.
        return _fragmentsWithMediaPath
            [ _gtmrtTKlCBCSvV5UtBgYAnkWOhb ].MediaPath;
    }

    /// <summary>
    /// Получить номер порта по-умолчанию.
    /// </summary>
    /// <returns>Номер порта по-умолчанию.</returns>
    protected override int GetRtspPort()
    {
        return 554;
    }

    protected override List<ArchiveFragment> _bGpBPoAbhTlicB7P36eSwgT8eje(
        DateTime start, DateTime end )
    {
        // Runs the camera search twice: once for media paths and once for plain ranges. The two
        // lists may not line up if the archive changes between calls.
        _fragmentsWithMediaPath = _mediaFileFinder.
            FindFragments( start, end );

        var fragments = _mediaFileFinder.GetFragments(start, end);
        return fragments;
    }

    /// <summary>
    /// Получить смещение времени фрагмента видео.
    /// </summary>
    /// <returns>Смещение времени фрагмента видео.</returns>
    protected override TimeSpan GetTimeOffset()
    {
        return TimeSpan.Zero;
    }

    /// <summary>
    /// Получить скорость воспроизведения архива.
    /// </summary>
    /// <returns>Скорость воспроизведения архива.</returns>
    protected override string GetPlaybackScale()
    {
        return "1.000";
    }

    protected override ArchiveReaderBase
        _Ei7L3ZousBoA3VzY0riXb8mTR1p(
        ArchiveRequestParameters parameters )
    {
        // Converts the session start into an NPT offset within the current fragment.
        NptTimeOffset info =
            new NptTimeOffset(
                              _FObzcY1K0obBgrNRSSwCghub5OW,
                              _kH4q5vJbHXZB2xo2ZZZ2neXfjtP
                                  [
                                    _gtmrtTKlCBCSvV5UtBgYAnkWOhb ].
                                  StartTime );

        return
            new ArchiveFrameRequest( parameters,
                                     _wdtdIetFM9CJlIixdxPoeqhcDf,
                                     _FObzcY1K0obBgrNRSSwCghub5OW,
                                     _rMfOSCJT5mzufh2M4Q2XANdmL3k,
                                     _dgnBtQNFIJDbA1PurTUk5aEIH3l,
                                     null, info );
    }
}
