/*
 * Declares a disposable factory that opens binary frames and frame headers for a channel request
 * and identifier, and builds readers over a frame's chunk collection.
 */
using Gardalor;
using System;
using System.Collections.ObjectModel;

internal interface IBinaryFrameFactory : IDisposable
{
    IBinaryFrame OpenFrame(IBytesMemoryManager memoryManager, IChannelRequest request, Guid id, uint? frameId, ushort? frameFlags);

    IBinaryFrameHeader OpenFrameHeader(IBytesMemoryManager memoryManager, IChannelRequest request, Guid id);

    IBinaryFrameReader CreateFrameReader(IBinaryFrame frame, ReadOnlyCollection<IBinaryFrameChunk> chunks, IBytesMemoryManager memoryManager);
}
