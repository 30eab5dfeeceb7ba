/*
 * RTSP playback stream that asks the device for recorded video from a start time, in a given
 * direction and at a given speed, and paces the decoded frames. Connect picks a lag target by
 * direction, and BuildQueryString assembles the /playback request from the channel mask, time,
 * direction and speed parts. OnVideoPacket stores each packet's timestamp, and OnVideoFrame
 * applies it before pushing the frame. The static GetArchiveFragments reads the device's HTTP
 * timeline in ten-minute slots and turns the marked slots into archive fragments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Basic.Device.CameraService;
using Basic.Diagnostics.EventHandling;
using Basic.Protocols.Http;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Rtsp.Messages;
using ConfigDevicesWPF.Models.Ltv.NVR.NVR_0840.ArchiveFragmentFinder;
using MideDor.DevCon.CALLEVEL.NVR.NVR_0840.Video;
using ConfigDevices;
using Basic.Data;

public
    class PlaybackSubStream : RtspLiveStreamProvider
{
    protected   const   int     PlaybackTimeoutSeconds        = 12;
    protected   const   int     DefaultSpeed                  = 1;
    /// <summary>
    /// The most marks requested at once, so longer ranges are split into several requests.
    /// </summary>
    private     const   int     MaxTimelineCount              = 1000;
    /// <summary>
    /// Each timeline mark covers this many seconds, and ParseTimeline uses the same 600 seconds as
    /// a literal.
    /// </summary>
    private     const   int     TimelineResolutionSeconds     = 10 * 60; // в секундах

    private     const   string  PlaybackPath                  = "/playback";

    protected ArchiveSubStreamParameters _archiveSubParams;
    /// <summary>
    /// Set by OnVideoPacket and consumed by OnVideoFrame, which resets it to null after each frame.
    /// </summary>
    protected DateTime? pendingFrameTime = null;

    /// <summary>
    /// Tick count of the last pushed frame, used to measure the gap between frames.
    /// </summary>
    protected int lastTickCount;
    protected int maxLagMs;

    public PlaybackSubStream(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this._archiveSubParams = subParams;
        this.lastTickCount = Environment.TickCount;
        this.rtspConfig.SetEncodingFormat(Basic.Deprecated.EncodingFormats.Unknown);
    }

    protected override bool Connect(
                 CancellationToken  token)
    {
        // A missing Forward value counts as forward here and in the query builders.
        if (!this._archiveSubParams.Forward.HasValue || this._archiveSubParams.Forward.Value)
        {
            // maxLagMs is the target gap in milliseconds between pushed frames in OnVideoFrame.
            // Backward playback uses the longer 1000.
            this.maxLagMs   = 83;
        }
        else
        {
            this.maxLagMs   = 1000;
        }

        return
            base.Connect(token);
    }

    protected override string GetPath()
    {
        return
            PlaybackPath;
    }

    protected override string BuildQueryString()
    {
        // The parts are joined with & in a fixed order. The additional-query and stream-index
        // parts come from base class members.
        return
            $"{PlaybackPath}?{this.LiveVideoChannelMask()}&{this.LiveAudioChannelMask()}&{this.BuildStartTimeQuery()}&{this.BuildEndTimeQuery()}&{this.BuildDirectionQuery()}&{this.BuildSpeedQuery()}&{this.BuildAdditionalQuery()}&{this.LiveStreamIndex()}";
    }

    protected override string LiveVideoChannelMask()
    {
        return
            $"Pb_video_channel_mask={this.ChannelMaskHex()}";
    }

    protected override string LiveAudioChannelMask()
    {
        return
            $"Pb_audio_channel_mask={this.ChannelMaskHex()}";
    }

    protected virtual string BuildSpeedQuery()
    {
        var         speed = 1;

        // Speeds of 1 or less are sent as 1, and larger ones are truncated, so 2.5 is sent as 2.
        if (
            this._archiveSubParams.Speed
            >
            1)
        {
            speed   = (int)this._archiveSubParams.Speed;
        }

        return
            $"Pb_speed={speed}";
    }

    protected virtual string BuildStartTimeQuery()
    {
        var         startTime = 0L;

        // StartTime is the anchor in both directions, in Unix time. Forward sends it as the start
        // and 0 as the end, while backward sends 0 as the start and StartTime as the end.
        if (!this._archiveSubParams.Forward.HasValue
            ||
            this._archiveSubParams.Forward.Value)
        {
            startTime   = TimeConverter.ToUnixTime(this._archiveSubParams.StartTime);
        }

        return
            $"Pb_start_time={startTime}";
    }

    protected virtual string BuildEndTimeQuery()
    {
        var         endTime = 0L;

        if (this._archiveSubParams.Forward.HasValue
            &&
            !this._archiveSubParams.Forward.Value)
        {
            endTime = TimeConverter.ToUnixTime(this._archiveSubParams.StartTime);
        }

        return
            $"Pb_end_time={endTime}";
    }

    protected virtual string BuildDirectionQuery()
    {
        var         direction = "Forward";

        if (this._archiveSubParams.Forward.HasValue
            &&
            !this._archiveSubParams.Forward.Value)
        {
            direction   = "Backward";
        }

        return
            $"Pb_direction={direction}";
    }

    protected override void OnVideoPacket(byte[] data, NvrMediaFrame frame)
    {
        // Stored before the base call so the decoded frame can take this packet's timestamp.
        this.pendingFrameTime = frame.Timestamp;

        base.OnVideoPacket(data, frame);
    }

    protected override
        void OnVideoFrame(
        RawVideoFrame                           frame)
    {
        // A decoded frame with no stored timestamp is logged and not pushed.
        if (this.pendingFrameTime != null)
        {
            frame.TimeStamp = this.pendingFrameTime.Value;

            var         thisTickCount       = Environment.TickCount;
            // With maxLagMs 83, 33 ms since the last frame and speed 2, the wait is (83 - 33) / 2
            // = 25 ms. A gap above maxLagMs means no wait.
            var         chunkDiffTimeStmp   = Math.Abs(thisTickCount - this.lastTickCount);
            
            if (chunkDiffTimeStmp <= this.maxLagMs)
            {
                var     sleep = (int)(Math.Abs(this.maxLagMs - chunkDiffTimeStmp) / this._archiveSubParams.Speed);
                
                ThreadHelper.Wait(sleep);
            }

            // The tick count is taken before waiting, so the wait counts toward the next frame's
            // gap.
            this.lastTickCount   = thisTickCount;
            this.PushFrame(frame);
        }
        else
        {
            Logger.Log("A01C641C-C1DC-4E56-898C-D0BD53130FDC");
        }
        this.pendingFrameTime = null;
    }

    public static List<ArchiveFragment> GetArchiveFragments(
        ConnectionParameters    conParams,
        DateTime                starttime,
        DateTime                endtime)
    {
        var                     ret             = new List<ArchiveFragment>();
        var                     credentials     = new NetworkCredential(conParams.Login, conParams.Password);

        var                     intervalTs      = endtime - starttime;

        // Only whole slots count. A range shorter than 600 seconds, or an end before the start,
        // yields an empty list, and any leftover under 600 seconds is dropped.
        var                     numIntervals    = (int)(intervalTs.TotalSeconds / TimelineResolutionSeconds);

        while (numIntervals > 0)
        {
            // Ten days is 1440 slots, fetched as 1000 and then 440, with the second request
            // starting 600000 seconds later.
            var count = numIntervals > MaxTimelineCount ? MaxTimelineCount : numIntervals;

            var response        = RequestTimeline(credentials, conParams.Address, starttime, count);
            var fragments       = ParseTimeline(response, count, conParams.ChannelNum - 1, starttime);

            // Each batch is appended after the earlier ones, so the fragments stay in time order.
            ret                 = ret.Concat(fragments).ToList();
            numIntervals        -= count;
            starttime           += TimeSpan.FromSeconds((double)count * TimelineResolutionSeconds);
        }
        return ret;
    }

    private static List<ArchiveFragment> ParseTimeline(
        string response, int count, int channelIndex, DateTime startTime)
        {
            var     fragments       = new List<ArchiveFragment>();
            // Takes the digit run after RTRes=, which holds count marks for each channel one after
            // another.
            var     pattern         = @"(?<=RTRes=)(?>\d+)";
            var     timeline        = Regex.Match(response, pattern).ToString();
            // With count 150 and channel index 1, the channel's marks are characters 150 to 299.
            // If the match is missing or too short, Substring throws and the exception reaches the
            // caller.
            var     offset          = count * channelIndex;
            var     channelTimeline = timeline.Substring(offset, count);
            var     fragmentStart   = startTime;

            DateTime    fragmentEnd;

            foreach (var mark in channelTimeline)
            {
                fragmentEnd = fragmentStart + TimeSpan.FromSeconds(600);

                int     value;

                // Each nonzero digit becomes its own ten-minute fragment, and neighbouring marked
                // slots are not merged.
                if (int.TryParse(mark.ToString(), out value) && value > 0)
                {
                    fragments.Add(new ArchiveFragment(fragmentStart, fragmentEnd));
                }

                fragmentStart = fragmentEnd;
            }

            return
                fragments;
        }

    private static string RequestTimeline(
        NetworkCredential   credentials,
        string              address,
        DateTime            startTime,
        int                 count)
    {
        var         response   = string.Empty;

        // A count over the limit returns an empty string without any request. GetArchiveFragments
        // never passes more than the limit.
        if (count <= MaxTimelineCount)
        {
            var query = $"/cgi-bin/webra_fcgi.fcgi?api=search.timeline&start_time={TimeConverter.ToUnixTime(startTime)}&resolution={TimelineResolutionSeconds}&count={count}&split_channel=1";

            var         url   = $"http://{address + query}";
            
            response   = HttpHelper.ReadResponseText(
                credentials,
                url,
                false,
                true,
                null,
                "\r\n",
                false,
                15000);
        }
        return
            response;
    }

}
