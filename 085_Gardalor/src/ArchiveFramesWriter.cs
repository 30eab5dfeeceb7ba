using Gardalor.RealTimeFrameProviding;

/// <summary>
/// A channel's stream into the archive, as the archive makes it (ArchiveManager2.CreateFramesWriterStream,
/// RawFrameArchiveWriter): each raw frame handed to it is passed to the archive for saving.
/// </summary>
public interface ArchiveFramesWriter
{
    /// <summary>True when the frame was passed to the archive for saving.</summary>
    bool TryWriteAsync(RawFrameWrapper frame);
}
