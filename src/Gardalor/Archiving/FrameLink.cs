using System;

namespace Gardalor.Archiving
{
    /// <summary>
    /// A frame of a channel at a time; physicLink, when set, is the byte form of the frame's ArchivePos.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class FrameLink
    {
        public Guid srcid;

        public DateTime timestmp;

        public byte[] physicLink;

        public FrameLink(Guid srcid, DateTime timestmp, byte[] physicLink = null)
        {
            this.srcid = srcid;
            this.timestmp = timestmp;
            this.physicLink = physicLink;
        }
    }
}
