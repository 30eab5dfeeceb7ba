using System;

namespace Gardalor.Archiving
{
    /// <summary>
    /// One answer of an archive search (used by the search workers): a found frame part, or none with the search's state
    /// (the time it has reached, and whether it is over).
    /// </summary>
    public class ArchiveFramePartResult
    {
        public ArchiveFramePartResult(FramePartLink framePart, DateTime searchTime, bool searchFinished)
        {
            FramePart = framePart;
            SearchState = new ArchiveFramePartResultStatus(searchTime, searchFinished);
        }

        public FramePartLink FramePart { get; private set; }

        public ArchiveFramePartResultStatus SearchState { get; private set; }
    }

    /// <summary> The state of an archive search: the time it has reached and whether it is over. </summary>
    [Serializable]
    public struct ArchiveFramePartResultStatus
    {
        public DateTime SearchTime;
        public bool SearchFinished;

        /// <summary>Set when no searched channel holds video in its range (088's cross-camera step processor).</summary>
        public bool NoArchive;

        /// <summary>A state with nothing set (088's cross-camera step processor sets NoArchive on a copy).</summary>
        public static readonly ArchiveFramePartResultStatus Empty = new ArchiveFramePartResultStatus();

        /// <summary>The channel of the part found (065's client search sets it: a frame part's state).</summary>
        public Guid Channel;

        /// <summary>Set on the state of a part found (065's client search: its start frame part).</summary>
        public bool Found;

        public ArchiveFramePartResultStatus(DateTime searchTime, bool searchFinished)
        {
            SearchTime = searchTime;
            SearchFinished = searchFinished;
        }

        public ArchiveFramePartResultStatus(DateTime searchTime, bool searchFinished, bool found, Guid channel)
            : this(searchTime, searchFinished)
        {
            Found = found;
            Channel = channel;
        }
    }
}
