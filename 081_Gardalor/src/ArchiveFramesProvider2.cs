/*
 * Starts playback of one channel's archive during construction and pushes a copy of each frame the
 * playback delivers into a queue writer supplied by the caller. The constructor subscribes the
 * frame handler before it calls Play, so frames delivered from the start of playback reach
 * OnArchiveFrame, which forwards them to OnFrameReceived. That handler enqueues each frame and
 * latches IsEndOfArchive when an event carries an end marker. Dispose stops and disposes the
 * playback, and it logs any failure instead of throwing.
 */
using CommonTools.DataQueue;
public class ArchiveFramesProvider2 : System.IDisposable, IFrameSink {
    private IPlaybackSession _playback;

    private bool _isEndOfArchive;

    private readonly ArchiveRequest _providerParams;
    private readonly IQueueWriter<Gardalor.RealTimeFrameProviding.FrameRef> _queue;

    public ChannelParamsBase GetProviderParams() {
        return _providerParams;
    }

    public ArchiveFramesProvider2(
        ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
        ArchiveRequest framesProviderParams,
        IQueueWriter<Gardalor.RealTimeFrameProviding.FrameRef> queue) {

        _providerParams = framesProviderParams;
        _queue = queue;

        _playback = new ArchivePlayback(archiveFramesReceiverFabric,
                                        framesProviderParams.ChannelId,
                                        framesProviderParams.CurrentUser,
                                        null,
                                        false);

        _playback.
            SubscribeFrames(OnArchiveFrame);

        // Key frames are requested for any backward playback and for forward playback at speed 2
        // or more, while all frames are requested only above speed 10. For example, forward at
        // speed 4 sets only sendKeyFrames, and forward at speed 1 sets neither.
        bool sendKeyFrames = !framesProviderParams.IsForward || framesProviderParams.ArchiveSpeed >= 2;
        bool sendAllFrames = framesProviderParams.ArchiveSpeed > 10;

        _playback.
            Play(
                framesProviderParams.IsForward,
                framesProviderParams.ArchiveSpeed,
                true,
                framesProviderParams.IsSoundOn,
                MimeTypes.Default,
                framesProviderParams.ArchiveStartTime,
                sendKeyFrames,
                sendAllFrames,
                false,
                framesProviderParams.SearchType);
    }

    public void Dispose() {
        try {
            _playback.Stop();
            ((System.IDisposable)_playback).Dispose();
            // Once the field is cleared, a second Dispose call fails at Stop, and the catch below
            // logs that failure instead of rethrowing it.
            _playback = null;
        } catch (System.Exception ex) {
            LoggerFactory.LogException(ex,
                                       "ArchiveFramesProvider->Dispose");
        }
    }

    public bool IsEndOfArchive { get { return _isEndOfArchive; } }

    private void OnFrameReceived(FrameEventArgs e) {
        try {
            // The flag is never reset once set, and a single event can carry both the end marker
            // and a last frame.
            if (e.EndOfArchive != null) {
                _isEndOfArchive = true;
            }

            if (e.frame != null) {
                // Exceptions from enqueueing are logged, so that frame is dropped and later frames
                // are still handled.
                _queue.Enqueue(e.frame.GetCopy());
            }
        } catch (System.Exception ex) {
            LoggerFactory.LogException(ex, "Exception in receiving frames from archive");
        }
    }

    private void OnArchiveFrame(System.Guid sourceId, FrameEventArgs e) {
        OnFrameReceived(e);
    }
}
