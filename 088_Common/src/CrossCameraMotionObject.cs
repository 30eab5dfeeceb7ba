/*
 * Adapts a FramePartWithReqId to the IFramePart interface used by cross-camera tracking, reading
 * id, position, source and timestamp from its link; source and timestamp cast the link to
 * FrameLink, so other link types throw on those calls. Unwrap turns an IFramePart back into the
 * wrapped part and rejects every other implementation.
 */
using InteractiveSearch.Common.CrossCameraTracking;

using System;
using System.Windows;

using Gardalor;
using Gardalor.Archiving;

internal class CrossCameraMotionObject :
    IFramePart
{
    readonly FramePartWithReqId _framePart;

    public Guid GetId() { return _framePart.Link.id; }

    public Guid GetSourceId() { return ((FrameLink)_framePart.Link).srcid; }

    public DateTime GetTimestamp() { return ((FrameLink)_framePart.Link).timestmp; }

    public MotionObjectFrame Frame { get { return _framePart.MotionObjectFrame; } }

    public Rect GetPosition() { return _framePart.Link.position; }

    public FramePartLink GetLink() { return _framePart.Link; }

    public FramePartWithReqId WrappedObject { get { return _framePart; } }

    internal CrossCameraMotionObject(FramePartWithReqId framePart) { _framePart = framePart; }

    internal static FramePartWithReqId Unwrap(IFramePart part)
    {
        CrossCameraMotionObject motionObject = part as CrossCameraMotionObject;
        // Only instances of this class carry a wrapped part, so any other IFramePart, including
        // null, is reported as a GardalorException instead of reaching the member access below.
        if (!(part is CrossCameraMotionObject)) { throw new GardalorException("invalid type of motion object for cross camera tracking function"); }
        return motionObject.WrappedObject;
    }
}
