using System;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding.Statistics;

namespace Gardalor
{
    /// <summary>
    /// One camera's streams (CameraStreamsInfoRequestProcessor, CameraStreamSizeResolver): its channel and the statistics
    /// of its live streams; a stream not seen yet has an empty size.
    /// </summary>
    public class CameraStreamsInfo
    {
        private readonly ChannelStatistics _statistics;

        public CameraStreamsInfo(Guid channelId, ChannelStatistics statistics)
        {
            ChannelId = channelId;
            _statistics = statistics;
        }

        public Guid ChannelId { get; }

        public StreamSizeStatistic GetStreamSize(ChannelStreamTypes streamType)
        {
            StreamStatistics stream;
            StreamSizeStatistic size;
            if (_statistics != null && _statistics.TryGetStreamStatistics(streamType, out stream) && stream.TryGetStreamSize(out size))
                return size;
            return new StreamSizeStatistic(Int32Size.Empty);
        }
    }
}
