/// <summary>
/// A stream of the archive read a batch at a time: up to ReadParams.FramesCount items in the direction asked, with how the
/// read ended. The engine's chunk streams (MediaContinuousReader, ThinningMediaStream, EmptyMediaStream) and its frame
/// stream (RawFramesStream).
/// </summary>
internal interface IMediaStreamBase<T>
{
    T[] Read(ReadParams readParams, out MediaStreamStatuses status);
}
