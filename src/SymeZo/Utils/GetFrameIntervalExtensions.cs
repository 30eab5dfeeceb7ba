/*
 * Copies the fields needed for the fps lookup from HLS worker parameters into a
 * GetFrameIntervalParameters. The HLS stream type is mapped to a channel video stream through
 * ToChannelStreamTypeVideo, and FrameIntervalsHelper consumes the result.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using SymeZo.Hls;

namespace SymeZo.Utils
{
    internal static class GetFrameIntervalExtensions
    {
        public static GetFrameIntervalParameters ToGetFrameIntervalParameters(
            this HlsWorkerParameters hlsParameters)
        {
            return new GetFrameIntervalParameters()
            {
                IsArchiveMode = hlsParameters.IsArchiveMode,
                ArchiveSpeed = hlsParameters.ArchiveSpeed,
                ChannelId = hlsParameters.ChannelId,
                User = hlsParameters.User,
                StreamType = hlsParameters.StreamType.ToChannelStreamTypeVideo(),
                ArchiveIsForward = hlsParameters.ArchiveIsForward
            };
        }
    }

    /// <summary>
    /// A plain carrier with no checks. ArchiveSpeed and ArchiveIsForward matter only when
    /// IsArchiveMode is true.
    /// </summary>
    internal class GetFrameIntervalParameters
    {
        public Guid ChannelId { get; set; }
        public User User { get; set; }
        public ChannelStreamTypes StreamType { get; set; }
        public bool IsArchiveMode { get; set; }
        public double ArchiveSpeed { get; set; }
        public bool ArchiveIsForward { get; set; }
    }
}
