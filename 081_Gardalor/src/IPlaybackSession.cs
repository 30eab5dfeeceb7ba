using System;
using Gardalor.NewArchive;

/// <summary>
/// Plays one channel's archive (ArchivePlayback): the frames go to the subscribers with the session's id, from Play on
/// until Stop.
/// </summary>
public interface IPlaybackSession : IDisposable
{
    void SubscribeFrames(Action<Guid, FrameEventArgs> handler);

    /// <summary>
    /// Plays from startTime in the direction and at the speed given: canSkipFrames lets the archive thin the stream,
    /// isSoundOn adds the sound, maxBufferedVideoFrames is how far the archive may read ahead; forceOnlyI,
    /// forceOnlyIfromDb and oneVideoFrameOnly ask for key frames only, key frames from the index only, a single frame.
    /// </summary>
    void Play(bool isForward, double speed, bool canSkipFrames, bool isSoundOn, int maxBufferedVideoFrames, DateTime startTime,
        bool forceOnlyI, bool forceOnlyIfromDb, bool oneVideoFrameOnly, SearchTypes searchType);

    void Stop();
}
