using System;
using System.Collections.Generic;
using System.Threading;

using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

using Basic.Data;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;
using ArchiveFileRecord = RemoteFileInfo;

/// <summary>
/// Воспроизведение архива
/// </summary>
internal class ArchiveSubStream4 : FrameStreamProvider
{
    public ArchiveSubStream4(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        _archiveSubParams = archiveSubParams;
        _AuthHelper = new ArchiveFileQuery(conParams);
        _pyVelocityBuffer = new FramePacer(archiveSubParams.Speed, PushFrame);
    }

    protected override bool OpenStream(CancellationToken cToken)
    {
        // The list is cached here for CreateStream to hand over, and an empty result aborts
        // opening with EndOfArchiveException.
        _cachedArchiveFiles = _AuthHelper.QueryArchiveFiles(_archiveSubParams.StartTime, DateTime.UtcNow);
        if (_cachedArchiveFiles.Count == 0) { throw new EndOfArchiveException("За нужное время нет фрагментов"); }
        return base.OpenStream(cToken);
    }

    protected override void CreateStream()
    {
        Connection = new ArchivePlaybackStream5(conParams, _archiveSubParams, _cachedArchiveFiles);
    }

    protected override void CreateVideoSource()
    {
        VideoSource = new VideoStreamDecoder(memoryManager);
        VideoSource.FrameReceived += VideoFrameReceived;
    }

    protected override void OnHeaderReceived(CustomHeaderBase binaryCustomHeader, ByteDataChunk chunk)
    {
        // The flag is read before the base handler runs, and the session moves to the next file
        // only after that handler returns.
        bool isNewFileFragment = ((CustomHeader)binaryCustomHeader).IsNewFileFrame;
        base.OnHeaderReceived(binaryCustomHeader, chunk);
        if (isNewFileFragment) { ((ArchivePlaybackStream5)Connection).AdvanceToNextFile(); }
    }

    protected override Mpeg4IFrame ReadVideoHeader(byte[] bufs)
    {
        Mpeg4IFrame result = base.ReadVideoHeader(bufs);
        // Flags is used as the frame rate that spaces P-frame timestamps.
        _frameRate = result.Flags;
        _baseTime = result.Timestamp.ToUniversalTime();
        return result;
    }

    private void VideoFrameReceived(Gardalor.Frames.Video.RawVideoFrame rawVideoFrame)
    {
        if (rawVideoFrame is RawH264IFrame)
        {
            rawVideoFrame.TimeStamp = _baseTime;
        }
        else
        {
            // Each P frame advances the clock by 1000/rate milliseconds, for example 40 ms at 25.
            if (rawVideoFrame is RawH264PFrame) { _baseTime = _baseTime.AddMilliseconds(1000D / _frameRate); }
            else
            {
                string msg = $"Expected H264, but got {rawVideoFrame.GetType().Name}";
                throw new UnsupportedCodecException(msg);
            }
            rawVideoFrame.TimeStamp = _baseTime;
        }
        _pyVelocityBuffer.EnqueueFrame(rawVideoFrame);
    }

    private readonly ArchiveFileQuery _AuthHelper;
    private readonly ArchiveSubStreamParameters _archiveSubParams;
    private readonly FramePacer _pyVelocityBuffer;
    private List<ArchiveFileRecord> _cachedArchiveFiles;
    private DateTime _baseTime;
    private int _frameRate;
    /// <summary>
    /// Values other than 1 map to Slow or Fast actions in the playback session.
    /// </summary>
    public static readonly double[] SpeedSteps = new[] { 0.5, 1, 2 };
}
