/*
 * Holds frames in key-frame groups before they are handed out for saving. Frames are buffered only
 * once the tracker reports `Processed` or `Completed`. Each new key frame moves the group gathered
 * since the previous key frame into the ready list. `QueryFrameForArchiveSave` drains the ready
 * list, and at end of archive it also drains the unfinished group.
 */
using System;
using Gardalor.Archiving.ExternalSync;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;

/// <summary>
/// Задача класса - убрать dependant frames с разрыва потока
/// 
/// </summary>
internal class ArchiveFrameBuffer : IFrameArchiveSaver
{
    protected List<RawFrameWrapper> IntermediateFrames;
    protected List<RawFrameWrapper> ReadyFramesForArchive;
    public ArchiveFrameBuffer(IArchiveTimeRange request, DateTime? endExclusive)
    {
        IntermediateFrames = new List<RawFrameWrapper>();
        ReadyFramesForArchive = new List<RawFrameWrapper>();
        _tracker = new ArchiveDownloadTracker(request, endExclusive);
    }
    private readonly IVideoFrameSink _tracker;

    public DownloadedState State
    {
        get { return _tracker.State; }
    }
    public DateTime DownloadStartTime
    {
        get { return _tracker.GetTimestamp(); }
    }
    private bool _hasKeyFrame;

    public bool QueryFrameForArchiveSave(out RawFrameWrapper[] frames, bool sourceReachEndOfArchive)
    {
        // At end of archive no further key frame will close the open group, so it is released as
        // it stands.
        if (sourceReachEndOfArchive)
        {
            ReadyFramesForArchive.AddRange(IntermediateFrames);
            IntermediateFrames.Clear();
        }
        frames = ReadyFramesForArchive.ToArray();
        ReadyFramesForArchive.Clear();
        return frames.Length > 0;
    }

    public void ProcessFrameForArchiveSave(RawFrameWrapper frame)
    {
        bool isIFrame = frame.IsVideoFrame();
        // Only video frames reach the tracker, so other frames never change the download state.
        if (isIFrame)
            _tracker.ProcessVideoFrame(frame);
        
        if (_tracker.State == DownloadedState.Processed ||
            _tracker.State == DownloadedState.Completed)
        {
            if (isIFrame && !frame.IsDependentFrame())
            {
                if (_hasKeyFrame)
                {
                    // The previous group is complete, so it becomes ready. The current key frame
                    // then starts the next group.
                    ReadyFramesForArchive.AddRange(IntermediateFrames);
                    IntermediateFrames.Clear();
                }
                else
                    _hasKeyFrame = true;
            }
            // Frames before the first key frame are dropped; an overflow reset later
            // requires a fresh key frame again.
            if (_hasKeyFrame)
                IntermediateFrames.Add(frame);
            ResetOnOverflow();
        }
    }
    private const int MaxBufferedFrames = 3000;

    private void ResetOnOverflow()
    {
        // Above 3000 frames in either list, all buffered frames are dropped rather than saved.
        if (IntermediateFrames.Count > MaxBufferedFrames || ReadyFramesForArchive.Count > MaxBufferedFrames)
        {
            IntermediateFrames.Clear();
            ReadyFramesForArchive.Clear();
            _hasKeyFrame = false;
        }
    }
}
