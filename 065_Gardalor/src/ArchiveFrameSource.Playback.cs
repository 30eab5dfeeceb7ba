using System;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.NewArchive;

/// <summary>
/// The playback side of ArchiveFrameSource: Play has a receiver of its own hand on the channel's archive frames as they
/// come, to the handlers given to SubscribeFramesReceived, until the archive ends (one FrameMessage with no frame and
/// the time reached) or Stop is called.
/// </summary>
public partial class ArchiveFrameSource
{
    private Action<Guid, FrameMessage> _framesReceived;
    private PlaybackTaker _playback;

    /// <summary>handler gets the channel id and each message of the playback.</summary>
    public void SubscribeFramesReceived(Action<Guid, FrameMessage> handler)
    {
        _framesReceived += handler;
    }

    /// <summary>
    /// Plays the archive from startTime on (null: from its beginning) in the direction and at the speed given, with
    /// sound when isSoundOn, at most maxBufferedVideoFrames video frames read ahead; canSkipFrames, forceOnlyI,
    /// forceOnlyIfromDb, oneVideoFrameOnly and searchType as ArchiveFramesReceiverParams takes them. A playback under
    /// way is stopped first.
    /// </summary>
    public void Play(bool isForward, double speed, bool canSkipFrames, bool isSoundOn, int maxBufferedVideoFrames,
        DateTime? startTime, bool forceOnlyI, bool forceOnlyIfromDb, bool oneVideoFrameOnly, SearchTypes searchType)
    {
        Stop();
        var link = new FrameLink(_channelId, startTime.GetValueOrDefault(), null);
        var receiverParams = new ArchiveFramesReceiverParams(Guid.NewGuid(), _channelId, link, isSoundOn ? link : null,
            Guid.NewGuid(), isForward, speed, canSkipFrames, forceOnlyI, forceOnlyIfromDb, oneVideoFrameOnly, searchType,
            _disableOldArchive);
        _playback = new PlaybackTaker(this, link.timestmp);
        _receiver = _framesReceiverFabric.GetFramesReceiver(receiverParams, _playback, maxBufferedVideoFrames, _user, _forceServerUrl);
        _receiver.Run();
    }

    /// <summary>Ends the playback; its handlers get nothing more.</summary>
    public void Stop()
    {
        if (_playback != null)
        {
            _playback.Cancel();
            _playback = null;
        }
        StopReceiver();
    }

    private void OnPlaybackMessage(FrameMessage message)
    {
        var handler = _framesReceived;
        if (handler != null)
            handler(_channelId, message);
    }

    /// <summary>
    /// Hands each batch's frame on as it comes; the video end notice (no frame) or the receiver's end becomes one
    /// message with no frame and the time of the last frame handed on (the start time when none was).
    /// </summary>
    private sealed class PlaybackTaker : Gardalor.Archiving.FrameCallback
    {
        private readonly ArchiveFrameSource _source;
        private readonly object _sync = new object();
        private DateTime _position;
        private bool _ended;

        public PlaybackTaker(ArchiveFrameSource source, DateTime startTime)
        {
            _source = source;
            _position = startTime;
        }

        public void SendMessage(ArchiveFramesMessage message)
        {
            lock (_sync)
            {
                if (_ended)
                    return;
                if (message.frame != null)
                {
                    _position = message.frame.FrameWrapper.TimeStamp;
                    _source.OnPlaybackMessage(new FrameMessage(message.frame, null));
                }
                if (message.isEndOfData || message.frame == null && message.frameType == Gardalor.FrameTypes.Video)
                    End();
            }
        }

        public void SetCompleted(bool completed)
        {
            lock (_sync)
            {
                if (!_ended)
                    End();
            }
        }

        public bool CanAcceptFrames()
        {
            return true;
        }

        public void Cancel()
        {
            lock (_sync)
            {
                _ended = true;
            }
        }

        private void End()
        {
            _ended = true;
            _source.OnPlaybackMessage(new FrameMessage(null, _position));
        }
    }
}
