/*
 * Builds a CameraStatistic for one channel from its real-time channel and, when one is given, the
 * archive reader. GetStreamStatus computes a status for every StreamTypes value, and one camera
 * status is then picked from those by a fixed priority. The archive contributes only the average
 * video bitrate. With no real-time channel, the stream dictionary stays empty and the status stays
 * Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.Monitoring;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;

public static class CameraStatisticsBuilder
{
    public static CameraStatistic GetCameraStatistic(
        SecChannel secChannel,
        ArchiveReader archiveReader,
        IRtChannelsProvider rtChannelsProvider)
    {
        var dict = new Dictionary<StreamTypes, StreamStatus>();
        var archiveBitrate = 0.0;
        var channelId = secChannel.Id;
        var channelRt = rtChannelsProvider.GetRealTimeCameraChannel(channelId);
        CameraStatus cameraStatus = CameraStatus.Ok;
        
        if (channelRt != null)
        {
            var stats = channelRt.GetStreamsStatistics();

            foreach (StreamTypes streamType in Enum.GetValues(typeof(StreamTypes)))
                dict[streamType] = GetStreamStatus(streamType, secChannel, channelRt, stats);

            var isErrorOnAnyStream = dict.Values.Any(streamStats => streamStats.IsErrorOnSound);
            var isErrorOnAnyVideoStream = dict.Values.Any(streamStats => streamStats.IsErrorOnVideo);

            // The channel counts as settled only after at least 60 seconds, measured as an
            // absolute difference from now.
            var isChannelTimeoutExceeded = Math.Abs((channelRt.CreateTime - DateTime.UtcNow).TotalSeconds) >= _channelCreatedTimeSecondsThreshold;

            // NoSubscribers wins when no stream has a long-lived video or sound subscriber, or
            // when the channel is younger than 60 seconds. For example, a channel created 30
            // seconds ago reports NoSubscribers even with subscribers present.
            if (!dict.Values.Any(streamStats => streamStats.IsVideoHasAnySubscribers ||
                                                streamStats.IsSoundHasAnySubscribers) ||
                !isChannelTimeoutExceeded)
            {
                cameraStatus = CameraStatus.NoSubscribers;
            }
            else if (!isErrorOnAnyStream && !isErrorOnAnyVideoStream)
            {
                cameraStatus = CameraStatus.Ok;
            }
            else if (dict[StreamTypes.Main].IsErrorOnVideo)
            {
                cameraStatus = CameraStatus.NoCameraStreamMainVideo;
            }
            else if (dict[StreamTypes.Extra].IsErrorOnVideo)
            {
                cameraStatus = CameraStatus.NoCameraStreamSecondVideo;
            }
            else if (dict[StreamTypes.Main].IsErrorOnSound)
            {
                cameraStatus = CameraStatus.NoCameraSoundMain;
            }
            else if (dict[StreamTypes.Extra].IsErrorOnSound)
            {
                cameraStatus = CameraStatus.NoCameraSoundSecond;
            }
            else if (isErrorOnAnyStream)
            {
                // Reached only when a sound error is on a stream type other than Main and Extra.
                cameraStatus = CameraStatus.Failure;
            }
        }

        if (archiveReader != null)
            archiveBitrate = archiveReader.GetStatistics().GetAverageBitrate(secChannel.Id, Gardalor.NewArchive.MediaTypes.Video);

        return new CameraStatistic(secChannel.Id, secChannel.Name, dict, archiveBitrate, cameraStatus);
    }

    private static readonly double _channelCreatedTimeSecondsThreshold = TimeSpan.FromSeconds(60d).TotalSeconds;

    private static bool IsBitrateTooLow(double bitrate)
    {
        return bitrate < 100.0;
    }

    private static readonly double _longLivedSubscriberSecondsThreshold = TimeSpan.FromSeconds(60d).TotalSeconds;

    private static StreamStatus GetStreamStatus(StreamTypes streamType,
        SecChannel secChannel,
        RealTimeCameraChannel realTimeCameraChannel,
        ChannelStatistics channelStatistic)
    {
        // StreamsSettings needs an entry for every StreamTypes value, since this method runs for
        // each of them.
        var isStreamEnabled = secChannel.StreamsSettings[streamType].IsEnabled;

        var channelStreamTypeVideo = streamType.ToVideoChannelStreamType();
        var channelStreamTypeSound = streamType.ToSoundChannelStreamType();

        var bitrate = 0.0;
        var soundBitrate = 0.0;

        // When no statistics exist for a stream, its bitrate stays 0, which counts as too low.
        if (channelStatistic.TryGetStreamStatistics(channelStreamTypeVideo, out StreamStatistics streamStats))
            streamStats.TryGetAvgFrameBitrate5Sec(out bitrate);

        if (channelStatistic.TryGetStreamStatistics(channelStreamTypeSound, out StreamStatistics streamStatsSound))
            streamStatsSound.TryGetAvgFrameBitrate5Sec(out soundBitrate);

        var isStreamHasAnySubscribers =
            realTimeCameraChannel.AnyLongLivedSubscriber(channelStreamTypeVideo, _longLivedSubscriberSecondsThreshold);

        var isSoundStreamHasAnySubscribers =
            realTimeCameraChannel.AnyLongLivedSubscriber(channelStreamTypeSound, _longLivedSubscriberSecondsThreshold);

        // An error is flagged only for a stream that has a subscriber older than 60 seconds and a
        // raw 5-second average below 100.
        var isErrorOnVideo = isStreamHasAnySubscribers && IsBitrateTooLow(bitrate);
        var isErrorOnSound = isSoundStreamHasAnySubscribers && IsBitrateTooLow(soundBitrate);
        // Scales by 8/1024/1024, so a raw 131072 gives 1.0.
        var bitrateMb = bitrate * 8 / 1024 / 1024;

        return new StreamStatus(isStreamEnabled, bitrateMb, isErrorOnVideo, isStreamHasAnySubscribers, isErrorOnSound, isSoundStreamHasAnySubscribers);
    }
}
