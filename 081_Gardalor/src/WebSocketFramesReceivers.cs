using System;
using System.Collections.Concurrent;
using Gardalor;
using Gardalor.CloudProviding;
using Gardalor.Frames;

/// <summary>
/// The frames other servers send over the web socket (the analytics pipe's serialized frames), kept as the latest
/// frame of each camera they are for.
/// </summary>
internal class WebSocketRawFramesDistributor : ConnectionManager, IService
{
    private readonly ConcurrentDictionary<Guid, RawFrame> _lastFrames = new ConcurrentDictionary<Guid, RawFrame>();

    public void ApplyConnectionDataReceived(Guid recipient, RawFrame frame)
    {
        _lastFrames[recipient] = frame;
    }
}

/// <summary>
/// The frames of cameras outside this server that clients send as binary frames, kept as the latest frame of each
/// camera until its sender goes.
/// </summary>
internal class ExternalBinaryFramesProvider : IExternalBinaryFramesProvider, IService
{
    // One store for the process: the web socket's instance puts frames in, the plug-ins' instance takes them out.
    private static readonly ConcurrentDictionary<Guid, BinaryFrame> _lastFrames = new ConcurrentDictionary<Guid, BinaryFrame>();

    public void AddFrame(BinaryFrame frame)
    {
        _lastFrames[frame.BinaryFrameHeader.ChannelId] = frame;
    }

    public void RemoveCamera(Guid cameraId)
    {
        _lastFrames.TryRemove(cameraId, out _);
    }

    public BinaryFrame GetFrameOrDefault(Guid cameraId)
    {
        BinaryFrame frame;
        return _lastFrames.TryRemove(cameraId, out frame) ? frame : null;
    }
}
