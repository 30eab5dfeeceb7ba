/*
 * Plays back a camera's recorded video over RTSP for one channel and forces MPEG-4 as the stream
 * format. InitializeTrack must run first. It opens the PSIA streaming client, takes the channel's
 * archive track and builds an ArchiveSearcher from that track's id, and the searcher then answers
 * fragment lookups. The playback URL and the speed text are built from that track and from the
 * sub-stream parameters.
 */
using System;
using System.Linq;

using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

public class ArchiveFrameProvider : ArchiveStreamProviderBase
{
    private const int RetryIntervalSeconds = 2;
    private int channelNumber;
    protected PsiaStreamingClient rtspSession;
    private ArchiveSearcher archiveSearcher;

    /// <summary>
    /// допустимые значения коэффициэнта скорости воспроизведения 
    /// </summary>
    public static readonly double[] AvailableSpeeds = { 0.25, 0.5, 1, 2, 4 };

    protected StreamTrack track;
    
    public ArchiveFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        subParams.StreamFormat = DynacolorStreamConfig.VideoFormat = Gardalor.Config.VideoStreamFormats.Mpeg4;
    }

    protected override bool InitializeTrack()
    {
        // Channel 0 is treated as channel 1 because the number is 1-based: GetTrackNumber indexes
        // ArchiveTracks with channelNumber - 1.
        channelNumber = conParams.ChannelNum;
        if (channelNumber == 0)
            channelNumber++;

        // The track comes from the session and the searcher needs the track id, so all three are
        // set in this order before the base initialization runs.
        rtspSession = CreateRtspSession();
        track = rtspSession.GetArchiveTrack(channelNumber);
        archiveSearcher = CreateArchiveSearcher(track.Id);

        return base.InitializeTrack();
    }

    protected virtual PsiaStreamingClient CreateRtspSession()
    {
        return new PsiaStreamingClient(conParams);
    }

    protected override void ReleaseRtspSession()
    {
        base.ReleaseRtspSession();

        if (rtspSession != null)
        {
            rtspSession.ClearCache();
            rtspSession = null;
        }
    }

    protected override int GetTrackNumber()
    {
        // This needs rtspSession, so it only works between InitializeTrack and ReleaseRtspSession;
        // the value returned as the track number is the track's RTSP port.
        StreamTrack archiveTrack = rtspSession.ArchiveTracks[channelNumber - 1];

        return archiveTrack.RtspPort;
    }

    protected override string BuildPlaybackUrl()
    {
        var url = track.StreamPath;

        // Both times are converted to local time and written as yyyyMMddTHHmmss.ffff, and the
        // trailing Z is copied literally.
        url += "?starttime=" + startTime.ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ") +
               "&endtime=" + endTime.ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ");

        return url;
    }


    protected override ArchiveRtspParameters CreateRtspParameters(FrameSink sink)
    {
        return new ArchiveReader(sink, connectionFactory, startTime.ToLocalTime(), endTime.ToLocalTime(), playbackUrl, null, null);
    }

    protected virtual ArchiveSearcher CreateArchiveSearcher(string trackId)
    {
        return new ArchiveSearcher(conParams, trackId);
    }

    protected override string GetSpeedText()
    {
        return FormatSpeed(ArchiveSubParams.Speed);
    }

    private string FormatSpeed(double speed)
    {
        // Picks the supported speed closest to the request, and the strict < keeps the earlier
        // entry on a tie: 3 gives distances 2.75, 2.5, 2, 1, 1 and resolves to 2, not 4.
        int nearestIndex = 0;
        var minDistance = Math.Abs(speed - AvailableSpeeds[nearestIndex]);

        double value;
        for (int i = 1; i < AvailableSpeeds.Length; i++)
        {
            double distance = Math.Abs(speed - AvailableSpeeds[i]);
            if (distance < minDistance)
            {
                minDistance = distance;
                nearestIndex = i;
            }
        }

        value = AvailableSpeeds[nearestIndex];
        // Reverse playback is sent as a negative value, so 2 played backwards becomes -2.00.
        if (ArchiveSubParams.Forward == false)
        {
            value *= -1;
        }

        // The en-US culture keeps a dot as the decimal separator whatever the machine's culture.
        return value.ToString("F2", new System.Globalization.CultureInfo("en-US"));
    }

    protected override System.Collections.Generic.List<ArchiveFragment> GetArchiveFragments(System.DateTime from, System.DateTime to)
    {
        return archiveSearcher.GetArchiveFragments(from, to);
    }

    protected override System.TimeSpan GetRetryInterval()
    {
        return new System.TimeSpan(0, 0, 2);
    }
}
