using System;

using Gardalor.Analysis;
using Gardalor.Archiving;

/// <summary>
/// Captures display data for one frame part: the motion object index resolved through the registry,
/// the link's color distance, and a group label.
/// </summary>
internal class TrackDescriptor
    : FramePartHandle
{
    readonly MotionObjectIndex _objectIndex;
    readonly double _colorDistance;
    readonly string _groupLabel;

    public MotionObjectIndex ObjectIndex() { return _objectIndex; }

    public double ColorDistance() { return _colorDistance; }

    public string GroupLabel() { return _groupLabel; }

    internal TrackDescriptor(FramePartWithReqId framePart)
    {
        _objectIndex = MotionIndexRegistry.GetInstance().
            GetIndex(framePart.Link.index);
        _colorDistance = framePart.Link.ColorDistance;
        // Links without a group get an empty label; grouped ones read as member number over count,
        // the group id, then the link id on a new line, e.g. "2/3: <group id>" followed by "<link
        // id>".
        if (framePart.Link.GroupId == Guid.Empty) { _groupLabel = string.Empty; }
        else
        {
            _groupLabel = framePart.Link.GroupMemberNumber +
                "/" + framePart.Link.GroupMemberCount + ": " + framePart.Link.GroupId +
                Environment.NewLine + framePart.Link.id;
        }
    }
}
