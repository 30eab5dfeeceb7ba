using System;

internal interface IShrinkableArchive : IDisposable
{
    WritingResult OpenRecord(FileMediaChunkReadState header);
    bool HasPendingData();
    /// <summary>
    /// Reports through shrinkedBytes how many bytes the shrink freed.
    /// </summary>
    void ShrinkFile(out long shrinkedBytes);
    /// <summary>
    /// The file being written.
    /// </summary>
    FileAccessEvent Archive();
}
