using System;
using Gardalor.Sound;

/// <summary>
/// A decoded sound frame as decoders hand it out (SoundFrameReference implements it): its source, timing, wave
/// format and the decoded samples.
/// </summary>
public interface DecodedSoundFrame
{
    Guid SourceId { get; }

    DateTime ReceivedTime { get; }

    bool HasDependencies { get; }

    Gardalor.FrameEncodingFormats EncodingFormat { get; }

    WaveFormat Format { get; }

    int SamplesPerSecond { get; }

    int BitsPerSample { get; }

    int Channels { get; }

    int Bitrate { get; }

    byte[] Data { get; }

    double LengthMs();
}
