/*
 * Declares read-only contracts that describe a stream, report what it can decode and carry, and
 * convert raw time values.
 */
using System;

public interface IStreamDescriptor
{
    Guid StreamId { get; }

    bool HasVideo { get; }

    StreamFormat Format { get; }

    double FrameRate { get; }

    bool HasSound();
}

public interface IStreamCapabilities
{
    bool CanDecodeAt(FrameSize frameSize);

    bool HasVideo();

    bool HasSound();

    bool HasMetadata();
}

public interface ITimeStampConverter
{
    FrameSize ConvertTimeStamp(RawTimeValue value);
}
