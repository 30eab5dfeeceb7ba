/*
 * Internal contract: start with playback parameters and archives, update timestamps, then flush or
 * commit pending data.
 */
using System;
using System.Collections.Generic;

internal interface IDataSyncTarget
{
    void Start(PlaybackParams playbackParams, List<RemoteArchiveInfo> archives);
    void UpdateTimestamp(DateTime timestamp);
    void FlushPending();
    void CommitPending();
}
