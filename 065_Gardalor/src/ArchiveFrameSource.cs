using System;
using System.Threading;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;

/// <summary>
/// Reads one channel's archive frames on demand through an archive frames receiver fabric: each GetNextFrames asks a
/// receiver of its own for the frames at a time and waits for the first batch of video frames.
/// </summary>
public partial class ArchiveFrameSource : IDisposable
{
    private readonly ArchiveFramesReceiverFabric _framesReceiverFabric;
    private readonly Guid _channelId;
    private readonly User _user;
    private readonly string _forceServerUrl;
    private readonly bool _disableOldArchive;
    private ArchiveFramesReceiverBase _receiver;

    public ArchiveFrameSource(ArchiveFramesReceiverFabric framesReceiverFabric, Guid channelId, User user, string forceServerUrl,
        bool disableOldArchive)
    {
        if (framesReceiverFabric == null)
            throw new ArgumentNullException("framesReceiverFabric");
        _framesReceiverFabric = framesReceiverFabric;
        _channelId = channelId;
        _user = user;
        _forceServerUrl = forceServerUrl;
        _disableOldArchive = disableOldArchive;
    }

    /// <summary>
    /// The first batch of video frames the archive gives from pos on in the search's direction (searchType, forward),
    /// at most maxPortionLen frames buffered, or null when the archive ends first or none comes within timeout ms.
    /// The caller owns the batch and disposes it.
    /// </summary>
    public ArchiveFramesMessage GetNextFrames(bool sound, double fps, bool forward, bool includeMotionData, int maxPortionLen,
        int timeout, Guid lastFrame, SearchTypes searchType, DateTime pos, bool seekToPrevIFrame, bool shortStreamOnlyIFrames,
        bool synchronousLookup)
    {
        StopReceiver();
        var link = new FrameLink(_channelId, pos, null);
        var receiverParams = new ArchiveFramesReceiverParams(Guid.NewGuid(), _channelId, link, sound ? link : null,
            Guid.NewGuid(), forward, fps, false, shortStreamOnlyIFrames, false, maxPortionLen == 1, searchType, _disableOldArchive);
        var taker = new FirstVideoBatch();
        _receiver = _framesReceiverFabric.GetFramesReceiver(receiverParams, taker, maxPortionLen, _user, _forceServerUrl);
        _receiver.Run();
        taker.Wait(timeout);
        StopReceiver();
        return taker.Take();
    }

    public void Dispose()
    {
        StopReceiver();
    }

    private void StopReceiver()
    {
        if (_receiver != null)
        {
            _receiver.Stop();
            _receiver = null;
        }
    }

    /// <summary>
    /// Keeps the first message that holds video frames and takes nothing after it; the end of the archive or of the
    /// receiver ends the wait empty-handed.
    /// </summary>
    private sealed class FirstVideoBatch : Gardalor.Archiving.FrameCallback
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private readonly object _sync = new object();
        private ArchiveFramesMessage _batch;
        private bool _taken;

        public void SendMessage(ArchiveFramesMessage message)
        {
            lock (_sync)
            {
                if (!_taken && _batch == null && message.frame != null && message.frameType == Gardalor.FrameTypes.Video)
                    _batch = message.GetCopy();
            }
            if (_batch != null || message.isEndOfData || message.frame == null && message.frameType == Gardalor.FrameTypes.Video)
                _done.Set();
        }

        public void SetCompleted(bool completed)
        {
            _done.Set();
        }

        public bool CanAcceptFrames()
        {
            return _batch == null;
        }

        public void Wait(int timeoutMs)
        {
            _done.WaitOne(timeoutMs);
        }

        public ArchiveFramesMessage Take()
        {
            lock (_sync)
            {
                var batch = _batch;
                _batch = null;
                _taken = true;
                return batch;
            }
        }
    }
}
