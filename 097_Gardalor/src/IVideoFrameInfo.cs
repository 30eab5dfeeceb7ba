using System;
using Gardalor;

/// <summary>
/// What is known of a decoded video frame: its picture (size, row length, pixel format, time stamp) and the source
/// frame it came from (source, key frame, encoding, dependencies, sequence, required types), which VideoFrameHeader
/// copies (ReferencedFrame2 implements it).
/// </summary>
public interface IVideoFrameInfo
{
    int Width { get; }

    int Height { get; }

    int Stride { get; }

    McPixelFormats Format { get; }

    DateTime TimeStamp { get; }

    Guid SourceId { get; }

    bool IsKeyFrame { get; }

    FrameEncodingFormats EncodingFormat { get; }

    int DependenciesCount { get; }

    int Sequence { get; }

    VideoRequiredTypes RequiredTypes { get; }

    VideoRequiredTypes OptionalTypes { get; }
}
