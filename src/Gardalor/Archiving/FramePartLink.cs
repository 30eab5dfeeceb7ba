using System;
using System.Drawing;
using System.Windows;

namespace Gardalor.Archiving
{
    /// <summary>
    /// What part of a frame a link points at.
    /// </summary>
    public enum FramePartLinkType
    {
        Frame,
        MotionObject,
        Person,
        TrackedObject,
        TrackerRect,
        FacePhoto
    }

    /// <summary>
    /// A part of a channel's frame at a time: position is the part's rectangle in fractions of the frame,
    /// index the serialized search index of the object seen there.
    /// </summary>
    [Serializable]
    public class FramePartLink : FrameLink
    {
        public Guid id;

        public Rect position;

        public byte[] index;

        public FramePartLinkType type;

        public Guid GroupId;

        /// <summary> The link's place (from 1) in its track's group and the group's size, as the tracking search groups them. </summary>
        public int GroupMemberNumber;

        public int GroupMemberCount;

        public double ColorDistance;

        public FramePartLink(Guid id, Guid srcid, DateTime timestmp, byte[] physicLink, Rect position, byte[] index, FramePartLinkType type = FramePartLinkType.Frame)
            : base(srcid, timestmp, physicLink)
        {
            this.id = id;
            this.position = position;
            this.index = index;
            this.type = type;
        }

        public RectangleF PositionF
        {
            get { return new RectangleF((float)position.X, (float)position.Y, (float)position.Width, (float)position.Height); }
        }

        public static int CompareByTime(FramePartLink a, FramePartLink b)
        {
            return FramePartLinkExtensions.CompareByTime(a, b);
        }
    }
}
