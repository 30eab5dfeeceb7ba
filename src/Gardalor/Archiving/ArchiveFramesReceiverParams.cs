using System;
using Gardalor.NewArchive;

namespace Gardalor.Archiving
{
    /// <summary>
    /// What a client asks a server's archive for (ArchiveFramesRequest carries it; ArchiveFramesRequestProcessor and
    /// the archive readers read it): the channel, where to start (VideoLink; SoundLink null when no sound is wanted),
    /// the direction and speed, and how the frames may be thinned.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ArchiveFramesReceiverParams
    {
        public ArchiveFramesReceiverParams(Guid groupId, Guid channelId, FrameLink videoLink, FrameLink soundLink,
            Guid sessionId, bool isForward, double speed, bool canSkipFrames, bool forceOnlyI, bool forceOnlyIfromDb,
            bool oneVideoFrameOnly, SearchTypes searchType, bool disableOldArchive)
        {
            GroupId = groupId;
            ChannelId = channelId;
            VideoLink = videoLink;
            SoundLink = soundLink;
            SessionId = sessionId;
            IsForward = isForward;
            Speed = speed;
            CanSkipFrames = canSkipFrames;
            ForceOnlyI = forceOnlyI;
            ForceOnlyIfromDb = forceOnlyIfromDb;
            OneVideoFrameOnly = oneVideoFrameOnly;
            SearchType = searchType;
            DisableOldArchive = disableOldArchive;
        }

        public Guid GroupId { get; private set; }

        public Guid ChannelId { get; private set; }

        public FrameLink VideoLink { get; private set; }

        public FrameLink SoundLink { get; private set; }

        public Guid SessionId { get; private set; }

        public bool IsForward { get; private set; }

        public double Speed { get; private set; }

        public bool CanSkipFrames { get; private set; }

        public bool ForceOnlyI { get; private set; }

        public bool ForceOnlyIfromDb { get; private set; }

        public bool OneVideoFrameOnly { get; private set; }

        public SearchTypes SearchType { get; private set; }

        public bool DisableOldArchive { get; private set; }
    }
}
