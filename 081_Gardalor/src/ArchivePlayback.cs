using System;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;

/// <summary>
/// Plays one channel's archive through an archive frames receiver fabric: Play asks the fabric for a receiver of the
/// frames from a time on, and hands each frame it sends to the subscribers; the archive's end notice arrives as
/// EndOfArchive (the time of the last frame read). Stop ends the receiver; nothing reaches the subscribers after it.
/// </summary>
public class ArchivePlayback : IPlaybackSession
{
    private readonly ArchiveFramesReceiverFabric _framesReceiverFabric;
    private readonly Guid _channelId;
    private readonly User _user;
    private readonly string _forceServerUrl;
    private readonly bool _disableOldArchive;
    private readonly Guid _sessionId = Guid.NewGuid();
    private readonly object _syncRoot = new object();
    private Action<Guid, FrameEventArgs> _frameReceived;
    private Taker _taker;

    public ArchivePlayback(ArchiveFramesReceiverFabric framesReceiverFabric, Guid channelId, User user, string forceServerUrl,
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

    public void SubscribeFrames(Action<Guid, FrameEventArgs> handler)
    {
        lock (_syncRoot)
            _frameReceived += handler;
    }

    public void Play(bool isForward, double speed, bool canSkipFrames, bool isSoundOn, int maxBufferedVideoFrames, DateTime startTime,
        bool forceOnlyI, bool forceOnlyIfromDb, bool oneVideoFrameOnly, SearchTypes searchType)
    {
        Stop();
        var link = new FrameLink(_channelId, startTime, null);
        var receiverParams = new ArchiveFramesReceiverParams(_sessionId, _channelId, link, isSoundOn ? link : null, _sessionId,
            isForward, speed, canSkipFrames, forceOnlyI, forceOnlyIfromDb, oneVideoFrameOnly, searchType, _disableOldArchive);
        lock (_syncRoot)
        {
            _taker = new Taker(this, startTime);
            _taker.Receiver = _framesReceiverFabric.GetFramesReceiver(receiverParams, _taker, maxBufferedVideoFrames, _user, _forceServerUrl);
            _taker.Receiver.Run();
        }
    }

    public void Stop()
    {
        Taker taker;
        lock (_syncRoot)
        {
            taker = _taker;
            _taker = null;
            if (taker != null)
                taker.IsStopped = true;
        }
        if (taker != null && taker.Receiver != null)
            taker.Receiver.Stop();
    }

    public void Dispose()
    {
        Stop();
        lock (_syncRoot)
            _frameReceived = null;
    }

    /// <summary>
    /// Under the lock, so that a frame being handed over when Stop is called is through before Stop returns. A
    /// receiver that completes without the end notice ends the playback all the same (ended).
    /// </summary>
    private void Deliver(Taker taker, ArchiveFramesMessage message, bool ended)
    {
        lock (_syncRoot)
        {
            if (taker.IsStopped || taker.HasEnded)
                return;
            if (message != null && message.link != null)
                taker.Position = message.link.timestmp;
            var handler = _frameReceived;
            if (message != null && message.frame != null && handler != null)
                handler(_sessionId, new FrameEventArgs(message.frame, null));
            if (ended || message.isEndOfData)
            {
                taker.HasEnded = true;
                if (handler != null)
                    handler(_sessionId, new FrameEventArgs(null, taker.Position));
            }
        }
    }

    /// <summary>
    /// What one Play's receiver sends to: it takes frames until its playback is stopped or played anew.
    /// </summary>
    private sealed class Taker : Gardalor.Archiving.FrameCallback
    {
        private readonly ArchivePlayback _playback;

        public volatile bool IsStopped;
        public bool HasEnded;
        public ArchiveFramesReceiverBase Receiver;
        public DateTime Position;

        public Taker(ArchivePlayback playback, DateTime startTime)
        {
            _playback = playback;
            Position = startTime;
        }

        public void SendMessage(ArchiveFramesMessage message)
        {
            _playback.Deliver(this, message, false);
        }

        public void SetCompleted(bool completed)
        {
            _playback.Deliver(this, null, true);
        }

        public bool CanAcceptFrames()
        {
            return !IsStopped && !HasEnded;
        }
    }
}
