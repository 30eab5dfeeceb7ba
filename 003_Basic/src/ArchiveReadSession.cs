using System;
using Basic.Parsing.ContentLevel;

/// <summary>
/// An archive file opened for reading its frames in order (AviFile; Mp4SampleReader).
/// </summary>
public interface ArchiveReadSession : IDisposable
{
    ReadFrameStatus ReadFrame(out TimedChunk frame);

    void SkipContent(TimeSpan position);
}
