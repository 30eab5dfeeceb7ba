using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// One frame an archive playback hands over (the taker copies it to keep it), or, with EndOfArchive set, the notice
/// that the archive ends there.
/// </summary>
public class FrameEventArgs : EventArgs
{
    public readonly FrameRef frame;

    public readonly DateTime? EndOfArchive;

    public FrameEventArgs(FrameRef frame, DateTime? endOfArchive)
    {
        this.frame = frame;
        EndOfArchive = endOfArchive;
    }
}
