using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Checks a flow of raw frames in order (MediaChunkFactory keeps one a direction): a frame that depends on frames
/// before it must follow the frame before it (its PrevFrameId is the last frame's id). The decoders check the same
/// link.
/// </summary>
internal class RawFramesFlowDependsValidator
{
    private readonly string _name;

    public RawFramesFlowDependsValidator(string name)
    {
        _name = name;
    }

    /// <summary>The id of the last frame checked; null before the first.</summary>
    public FrameId? PrevFrameId { get; private set; }

    /// <summary>Throws when a dependent frame does not follow the frame before it; the frame becomes the last one.</summary>
    public void ValidateNextFrame(RawFrameWrapper frame)
    {
        if (frame == null)
            throw new ArgumentNullException("frame");
        var prev = PrevFrameId;
        PrevFrameId = frame.Id;
        if (frame.DependenciesCount > 0 && (frame.PrevFrameId == null || prev == null || frame.PrevFrameId.Value != prev.Value))
            throw new InvalidOperationException(_name + ": the dependent frame " + frame.Id + " does not follow the frame before it.");
    }
}
