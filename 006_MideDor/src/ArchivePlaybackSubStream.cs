/*
 * Plays archive video through an ArchiveReadLoop and a DynamicChannelService frame provider, with
 * a one-second retry interval, and jumps over gaps between recorded fragments. On each video frame
 * it checks the current fragment; when playback nears that fragment's end and the next one does
 * not start where it ends, it moves the start time and asks for a restart.
 */
using System;
using System.Linq;

using Basic;
using Basic.Attributes;
using Basic.Extensions;
using Basic.Services;
using Basic.Utils;
using Basic.Utils.Threading;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.CameraServices;
using Gardalor.IpDevices.Storage.Archive;

using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;

using Gardalor.IpDevices.Streaming;
using Gardalor.IpDevices.Streaming.Sound;

using System.Streaming.SoundArchiveRandomAccessProviding;
using Gardalor.IpDevices.Diagnostics;

internal class ArchivePlaybackSubStream : ArchiveStreamBase
{
    public ArchivePlaybackSubStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        archiveLoop = new ArchiveReadLoop();
    }

    protected override StreamingChannelProvider CreateFrameProvider()
    {
        return new DynamicChannelService(conParams, null);
    }

    protected override void OnSubStreamStarted()
    {
    }

    protected override TimeSpan RetryInterval()
    {
        return new TimeSpan(0, 0, 1);
    }

    protected override void OnVideoFrame(RawVideoFrame videoFrame)
    {
        // Example: fragment ends 10:00:00 and the next starts 10:05:00; at frame time 09:59:59 the
        // start becomes 10:05:00. The last fragment, or fragments that touch, never trigger this.
        if (currentFragmentIndex + 1 < archiveFragments.Count() && currentFrameTime >= archiveFragments[currentFragmentIndex].EndTime.AddSeconds(-1) && archiveFragments[currentFragmentIndex].EndTime != archiveFragments[currentFragmentIndex + 1].StartTime)
        {
            ArchiveSubParams.StartTime = archiveFragments[currentFragmentIndex + 1].StartTime;
            playbackState.RestartRequested = true;
        }
    }
}
