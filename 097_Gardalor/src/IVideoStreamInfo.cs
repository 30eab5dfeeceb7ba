/*
 * Declares read-only video stream metadata, namely id, interlacing, color info, start time and
 * duration, plus a seekability query.
 */
using System;
using Gardalor;

public interface IVideoStreamInfo
{
    Guid Id
    {
        get;
    }

    bool IsInterlaced
    {
        get;
    }

    ChannelLoadSnapshot ColorInfo
    {
        get;
    }

    double StartTime
    {
        get;
    }

    double Duration
    {
        get;
    }

    bool CanSeek();
}
