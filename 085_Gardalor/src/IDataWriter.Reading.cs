/// <summary>
/// The result of a seek in an archive file (IArchiveSearcher.SeekRecord; ContinuousFileReader): the blocks read so far and
/// how the read ended; WriteRecord reads the next batch into them. MediaContinuousReader and ChunkHelpers read these two.
/// </summary>
internal partial interface IDataWriter
{
    RecordBatch[] Batches { get; }

    Gardalor.NewArchive.FileReadingStatuses ReadingStatus { get; }
}
