/*
 * Read-only description of one HLS session: playlist name, channel, user, stream type, a mode
 * switch, archive playback settings and a sound flag. The worker picks realtime or archive pumping
 * by IsArchiveMode. The archive fields are read only on the archive path, and the storage also
 * passes IsArchiveMode to the playlist so archive playlists carry per-segment dates.
 */
using System;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.NewArchive;
using Gardalor.Config;
using SymeZo.Utils;

namespace SymeZo.Hls
{
    class HlsWorkerParameters
    {
        public readonly string PlayListName;
        public readonly Guid ChannelId;
        public readonly User User;
        public readonly StreamTypes StreamType;
        public readonly bool IsArchiveMode;
        public readonly bool ArchiveIsForward;
        public readonly double ArchiveSpeed;
        public readonly DateTime ArchiveStartTime;
        public readonly bool IsSoundOn;

        public HlsWorkerParameters(string playListName, Guid channelId, User user, StreamTypes streamType, bool isArchiveMode, bool archiveIsForward, double archiveSpeed, DateTime archiveStartTime, bool isSoundOn)
        {
            
            PlayListName = playListName;
            ChannelId = channelId;
            User = user;
            StreamType = streamType;
            IsArchiveMode = isArchiveMode;
            ArchiveIsForward = archiveIsForward;
            ArchiveSpeed = archiveSpeed;
            ArchiveStartTime = archiveStartTime;
            IsSoundOn = isSoundOn;
        }

        /// <summary>
        /// Reads User.Name, so User must be non-null here. IsSoundOn is not included.
        /// </summary>
        public string GetDebugStr()
        {
            return string.Format("ChannelId = {0}, PlayListName = {1}, User={2}, StreamType={3}, IsArchiveMode={4}, ArchiveIsForward={5}, ArchiveSpeed={6}, ArchiveStartTime={7} ",
                ChannelId, PlayListName, User.Name, StreamType, IsArchiveMode, ArchiveIsForward, ArchiveSpeed, ArchiveStartTime);
        }
    }
}
