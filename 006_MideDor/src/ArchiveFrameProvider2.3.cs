/*
 * Plays back archived H.264 video from a list of archive fragments. ResetState fetches the
 * fragments from the requested start time up to the current UTC time and throws when there are
 * none. CreateArchiveSource then builds a playback stream over that list, and CreateVideoStream
 * builds a dispatcher whose decoded frames arrive in OnFrameDecoded. Each video header resets the
 * base timestamp and FPS. I-frames take that timestamp, P-frames advance it by one frame interval,
 * and each stamped frame goes to the pacer. When a received frame is marked last, the playback
 * stream is moved on to the next fragment.
 */
using System;
using System.Collections.Generic;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;

class ArchiveFrameProvider2 : FrameProvider
{
    #region Fields

    NoviCAM_VideoArchiveListingStream _fragmentProlongStream;

    private readonly ArchiveSubStreamParameters _archiveSubParams;
    public static readonly double[] PlaybackSpeeds = new[] { 0.5, 1, 2 };

    /// <summary>
    /// Receives every stamped frame and hands it back to ProcessFrame, paced by the requested
    /// playback speed.
    /// </summary>
    private readonly PlaybackPacer _ptsManager;

    /// <summary>
    /// Filled by ResetState. CreateArchiveSource passes it to the playback stream, which walks it
    /// by index.
    /// </summary>
    private List<ArchiveFile> _fragments;

    /// <summary>
    /// Текущее время кадров
    /// </summary>
    private DateTime _prevFrameTime;
    /// <summary>
    /// Текущий FPS видеопотока
    /// </summary>
    private int _currentFps;
    #endregion
    
    #region Ctor

    public ArchiveFrameProvider2(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        _archiveSubParams = archiveSubParams;
        _fragmentProlongStream = new NoviCAM_VideoArchiveListingStream(conParams);
        _ptsManager = new PlaybackPacer(archiveSubParams.Speed, new PlaybackPacer.PacerCallback(ProcessFrame));
    }

    #endregion
    
    #region Private Methods
    
    /// <summary>
    /// Get list of archive fragments
    /// </summary>
    protected override bool ResetState()
    {
        // The end of the range is the current moment, so the listing covers everything recorded
        // since StartTime.
        _fragments = _fragmentProlongStream.GetArchiveFiles(_archiveSubParams.StartTime, DateTime.UtcNow);
        
        if (_fragments.Count == 0)
            throw new EndOfArchiveException("За нужное время нет фрагментов");
        
        return base.ResetState();
    }
    protected override void CreateArchiveSource()
    {
        ArchiveSource = new ArchivePlaybackStream3(conParams, _archiveSubParams, _fragments);
    }

    protected override void CreateVideoStream()
    {
        VideoStream = new FrameDispatcher2(ReferencedBytes);

        VideoStream.FrameConverted += OnFrameDecoded;
    }


    protected override void OnFrameReceived(CustomHeaderBase header, ByteDataChunk data)
    {
        // IsLast is read before the base call, so the switch to the next fragment happens only
        // after this final frame has been handled.
        var isLast = ((FrameHeader)header).IsLast;
        
        base.OnFrameReceived(header, data);
        
        // Restart throws EndOfArchiveException once no fragment is left, which ends playback.
        if (isLast)
        {
            ((ArchivePlaybackStream3)ArchiveSource).Restart();
        }
    }

    protected override VideoFrameHeader CreateVideoHeader(byte[] packet)
    {
        var result = base.CreateVideoHeader(packet);

        // These two values restart the timestamp sequence that OnFrameDecoded continues for the
        // following P-frames.
        _currentFps = result.FPS;
        _prevFrameTime = result.Timestamp.ToUniversalTime();

        
        return result;
    }

    /// <summary>
    /// Assigns timestamps to decoded frames before pacing. Only H.264 I- and P-frames are accepted;
    /// any other frame type throws UnsupportedCodecException.
    /// </summary>
    void OnFrameDecoded(RawVideoFrame frame)
    {
        if(frame is RawH264IFrame)
        {
            frame.TimeStamp = _prevFrameTime;
        }
        else if(frame is RawH264PFrame)
        {
            // One frame interval is 1000 / FPS milliseconds. At 25 FPS each P-frame is stamped 40
            // ms after the previous frame.
            _prevFrameTime = _prevFrameTime.AddMilliseconds(1000d / _currentFps);
            
            frame.TimeStamp = _prevFrameTime;
        }
        else
            throw new UnsupportedCodecException("Expected H264, but got " + frame.GetType().Name);

        _ptsManager.SetNewFrame(frame);
    }

    
    
    #endregion
}
