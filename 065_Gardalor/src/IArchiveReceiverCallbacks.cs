/*
 * Declares the callbacks an archive receiver makes: fragment batches with their playback
 * parameters, the latest frame time, and end-of-data or no-data signals.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.ClientServer.ClientLib;
using Gardalor.RealTimeFrameProviding;

// ReSharper disable once CheckNamespace

internal interface IArchiveReceiverCallbacks
{
    void AddFragments(PlaybackParams playbackParams, List<ArchiveFragment> fragments);
    void SetLastFrameTime(DateTime time);
    void OnEndOfData();
    void OnNoData();
}
