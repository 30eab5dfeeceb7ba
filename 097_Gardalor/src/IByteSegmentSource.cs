/// <summary>
/// A decoded picture built from a pixel buffer, as the decoding service hands it out (ReferencedVideoFrame).
/// </summary>
public interface IByteSegmentSource
{
    Gardalor.VideoRequiredTypes RequiredTypes { get; }
}
