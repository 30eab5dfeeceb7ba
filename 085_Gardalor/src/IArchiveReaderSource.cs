/// <summary>
/// The archive engine's stream of one channel's chunks (055's MediaStream, which IMediaReader.CreateStream opens), read as
/// chunks each with the chunks it depends on.
/// </summary>
internal interface IArchiveReaderSource : MediaStream, IMediaStreamBase<MediaChunkWithDependencies>
{
}
