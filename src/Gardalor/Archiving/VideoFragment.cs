using System;
using Gardalor.NewArchive;

namespace Gardalor.Archiving
{
    /// <summary>
    /// A recorded span of a channel: the frame it begins with, the frame it ends with and its kind.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class VideoFragment
    {
        public Guid id;

        public FrameLink begLink;

        public FrameLink endLink;

        public FragmentTypes FragmentType;

        public VideoFragment(Guid id, FrameLink begLink, FrameLink endLink, FragmentTypes fragmentType)
        {
            this.id = id;
            this.begLink = begLink;
            this.endLink = endLink;
            FragmentType = fragmentType;
        }

        /// <summary>A span of recorded video (FragmentTypes.Video).</summary>
        public VideoFragment(Guid id, FrameLink begLink, FrameLink endLink)
            : this(id, begLink, endLink, FragmentTypes.Video)
        {
        }
    }
}
