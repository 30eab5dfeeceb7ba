/*
 * Declares a disposable reader that reads an event frame or its RTSP source info for one channel,
 * and parses a frame into a binary stream reader over configured media tracks.
 */
using System;
using System.Collections.ObjectModel;
using Gardalor;

internal interface IFrameReader : IDisposable
{
    /// <summary>
    /// Timestamp and sequence number are nullable, so a caller may leave either one unset.
    /// </summary>
    EventFrame ReadFrame(IBytesMemoryManager memoryManager, RtspRequestParams requestParams, Guid channelId, uint? timestamp, ushort? sequenceNumber);

    RtspSource ReadFrameInfo(IBytesMemoryManager memoryManager, RtspRequestParams requestParams, Guid channelId);

    IBinaryStreamReader ParseFrames(EventFrame frame, ReadOnlyCollection<ConfiguredMediaTrack> tracks, IBytesMemoryManager memoryManager);
}
