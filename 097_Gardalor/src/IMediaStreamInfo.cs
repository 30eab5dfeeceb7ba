/*
 * A read-only stream description with a Guid, an active flag, a format, a duration and a
 * validation call.
 */
using System;
using Gardalor.Frames.Video.MJPEG;

public interface IMediaStreamInfo
{
    Guid Id { get; }

    bool IsActive { get; }

    LoadSnapshot Format { get; }

    double Duration { get; }

    bool Validate();
}
