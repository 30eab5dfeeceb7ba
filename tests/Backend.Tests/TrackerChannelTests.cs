using System;
using System.Linq;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Xunit;

namespace Backend.Tests
{
    public class TrackerChannelTests
    {
        // The tracker's channel (056's TrackerChannel over the tracking library): a bright square moving right over a
        // still picture is one group whose boxes follow it; once it has gone, the group comes out once more, lost.
        [Fact]
        public unsafe void AMovingObjectIsOneGroupThatFollowsItAndIsLostWhenGone()
        {
            const int width = 160, height = 120;
            IntPtr handle = IntPtr.Zero;
            ChannelInterop.InitializeTracker();
            ChannelInterop.CreateChannel(ref handle, width, height, false, false);
            try
            {
                var channel = new TrackerChannel(new ChannelSettings(), handle, TrackerType.Local);
                var start = new DateTime(2026, 1, 1, 12, 0, 0);
                int groupId = 0, lastX = -1;
                for (int frame = 0; frame < 20; frame++)
                {
                    var gray = new byte[width * height];
                    if (frame > 0 && frame < 12)
                        for (int y = 50; y < 70; y++)
                            for (int x = 10 * frame; x < 10 * frame + 20; x++)
                                gray[y * width + x] = 200;
                    fixed (byte* p = gray)
                    {
                        var info = new DetectionInfo { width = width, height = height, yCbCrForEachBlock = p, prevGrayFrameBytes = p, timeStamp = start.AddSeconds(frame * 0.2).ToFileTime() };
                        channel.ProcessImage(null, ref info);
                    }
                    var groups = channel.PrevResult.Groups;
                    if (frame > 0 && frame < 12)
                    {
                        var group = Assert.Single(groups);
                        if (groupId == 0)
                            groupId = group.Group.id;
                        Assert.Equal(groupId, group.Group.id);
                        var last = group.AllObjects.Last().Blob;
                        Assert.Equal(frame, group.AllObjects.Count);
                        Assert.True(last.x > lastX);
                        lastX = last.x;
                        Assert.Equal(8, group.Contour.Count);
                        Assert.False(group.IsFlagRaised(TrackFlagsBitIndex.Lost));
                    }
                    else if (frame == 16)
                        Assert.True(Assert.Single(groups).IsFlagRaised(TrackFlagsBitIndex.Lost));
                    else
                        Assert.Null(groups);
                }
            }
            finally
            {
                NativeRcore.ClearChannelHandle(ref handle);
            }
        }
    }
}
