/*
 * Plays recorded video fragments as a camera stream. OpenStream builds the downloader, fragment
 * provider and frame filter, asks the play-time helper for the actual start time, and starts
 * downloading from there. PlaybackLoop then takes each downloaded file, reads its frames through a
 * session from CreateReadSession and submits them to a decoder. Each decoded frame is stamped with
 * the fragment start plus the last submitted offset. Frames earlier than the playback position are
 * dropped, and the rest go through a frame-rate limiter to PushFrame. OpenStream, PlaybackLoop and
 * ProcessFragment share _needsSeek and _playbackPosition.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Frames;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;
using Basic.Device.Storage.SD;
using Basic.Exceptions;
using Basic.Parsing;

public abstract class ArchivePlaybackSource : CameraStreamBase
{
    private readonly FrameRateLimiter _frameRateLimiter;
    private DateTime _fragmentStartTime;
    private TimeSpan _frameOffset;
    private FileDownloadPipeline _downloader;
    private VideoStreamDecoder _decoder;
    private VideoCodec2 _codec;
    private ArchivePlayTimeHelper<ArchiveFragment> _playTimeHelper;
    private ArchiveFragmentProvider _fragmentProvider;
    private readonly ArchiveSubStreamParameters _archiveSubStreamParams;

    /// <summary>
    /// OpenStream sets this, and ProcessFragment clears it after its first skip, so only the first
    /// fragment read after opening is trimmed.
    /// </summary>
    protected bool _needsSeek;
    protected DateTime _playbackPosition;

    protected abstract bool IsPositionFixed();
    public abstract FileDownloadPipeline CreateDownloader();
    protected abstract ArchiveFragmentProvider CreateFragmentProvider();
    protected abstract VideoCodec2 CreateFrameFilter();
    protected abstract ArchiveReadSession CreateReadSession(IReferencedBytes content);

    protected ArchivePlaybackSource(ConnectionParameters conParams, ArchiveSubStreamParameters subParams) :
        base(conParams, subParams)
    {
        _frameRateLimiter = new FrameRateLimiter(subParams.Speed, PushFrame);
        _archiveSubStreamParams = subParams;
    }

    protected override bool OpenStream(CancellationToken t)
    {
        // подготовка
        EnsureComponents();

        // получить фактическое время начала воспроизведения
        _playbackPosition = _playTimeHelper.GetActualStartTime();

        _needsSeek = true;
        _downloader.Start(_playbackPosition);
        return true;
    }

    protected void EnsureComponents()
    {
        if (_downloader == null)
            _downloader = CreateDownloader();

        if (_fragmentProvider == null)
            _fragmentProvider = CreateFragmentProvider();

        if (_codec == null)
            _codec = CreateFrameFilter();

        // Unlike the three components above, which are created once and reused, the helper is
        // rebuilt on every call; it gets fragments through the provider's GetArchiveFragments.
        _playTimeHelper = new ArchivePlayTimeHelper<ArchiveFragment>(_archiveSubStreamParams,
            _fragmentProvider.GetArchiveFragments);
    }

    protected override void ClearSources()
    {
        _downloader.Stop();
    }

    protected override void PlaybackLoop(CancellationToken t)
    {
        _decoder = new VideoStreamDecoder(memoryManager);
        _decoder.FrameReceived += OnFrameDecoded;

        while (!t.IsCancellationRequested && !isRunning)
        {
            var status = _downloader.GetNextFile(out DownloadedFile frag);
            if (status == DownloadStatus.NoMoreFiles)
                throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
            using (frag)
            {
                _fragmentStartTime = frag.Info.StartTime;

                // When the position is not fixed, it follows each fragment's start, so the seek in
                // ProcessFragment computes a zero skip.
                if (!IsPositionFixed())
                {
                    _playbackPosition = frag.Info.StartTime;
                }

                ProcessFragment(frag);
            }

        }
        // Cancellation also ends up here, so leaving the loop always raises EndOfArchiveException.
        throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
    }

    protected void ProcessFragment(DownloadedFile file)
    {
        using (var session = CreateReadSession(file.Content))
        {
            // skip common part
            if (_needsSeek)
            {
                // Example: a position of 12:00:30 and a fragment start of 12:00:00 give 30 seconds
                // skipped before the first frame is read.
                TimeSpan skippedTime = _playbackPosition - file.Info.StartTime;
                if (skippedTime != TimeSpan.Zero)
                    session.SkipContent(skippedTime);
                _needsSeek = false;
            }
            while (session.ReadFrame(out var frame) != Basic.Parsing.ContentLevel.ReadFrameStatus.EndOfFile)
            {
                SendFrameData(frame.Chunk, frame.Duration, true);
            }
        }
    }

    protected void SendFrameData(byte[] data, TimeSpan offset, bool flag)
    {
        _frameOffset = offset;
        _decoder.Submit(data, true, _codec);
    }

    protected void SendFrameData(ByteDataChunk data, TimeSpan offset, bool flag)
    {
        _frameOffset = offset;
        _decoder.Submit(data, true, _codec);
    }

    private void OnFrameDecoded(RawFrame frame)
    {
        // This uses the offset stored by the latest SendFrameData call. With a fragment start of
        // 12:00:00, an offset of 3 s and a position of 12:00:05, the frame is stamped 12:00:03 and
        // dropped below.
        frame.TimeStamp = _fragmentStartTime + _frameOffset;

        if (frame.TimeStamp < _playbackPosition)
            return;
        _frameRateLimiter.ProcessFrame(frame);
    }
}
