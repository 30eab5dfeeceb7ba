/*
 * Adapts a FramePartWithReqId to the IInIntervalTreeNodeData interface so that cross-camera
 * tracking can keep frame parts as interval-tree nodes. The getters read the link id, source id,
 * timestamp and position through the wrapped part's Link on every call, and FromMotionObject turns
 * a node back into its frame part.
 */
using System;
using System.Windows;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Frames;
using Gardalor.Gui.AnalyticExplorer.XControls.Algoritms;

class CrossCameraMotionWrapper: IInIntervalTreeNodeData
{
    private readonly FramePartWithReqId _framePartWithReqId;

    public Guid GetLinkId()
    {
        return _framePartWithReqId.Link.id;
    }
    public Guid GetSourceId()
    {
        return _framePartWithReqId.Link.srcid;
    }

    public DateTime GetTimestamp()
    {
        return _framePartWithReqId.Link.timestmp;
    }

    public MotionObjectFrame GetMotionObjectFrame()
    {
        return _framePartWithReqId.MotionObjectFrame;
    }

    public Rect GetPosition()
    {
        return _framePartWithReqId.Link.position;
    }

    public FramePartLink GetLink()
    {
        return _framePartWithReqId.Link;
    }

    public FramePartWithReqId FramePart
    {
        get { return _framePartWithReqId; }
    }

    /// <summary>
    /// Stores the given part by reference, so every later getter reflects the current state of that
    /// same object.
    /// </summary>
    internal CrossCameraMotionWrapper(FramePartWithReqId link)
    {
        _framePartWithReqId = link;
    }
    /// <summary>
    /// Only nodes built by this wrapper can be unwrapped, and the cast result is returned directly
    /// once the type check has passed.
    /// </summary>
    internal static FramePartWithReqId FromMotionObject(IInIntervalTreeNodeData data )
    {
        var castedIvTreeData = data as CrossCameraMotionWrapper;
        // Any other node type gets an GardalorException here instead of a null result from the cast.
        if (!(data is CrossCameraMotionWrapper))
        {
            throw new GardalorException("invalid type of motion object for cross camera tracking function");
        }

        return castedIvTreeData.FramePart;
    }
}
