using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The sample reader plug-in (one of 006's top-level camera plug-ins), loaded by the server's plug-in host: a channel
    // of its type made from the server's registry plays the pictures of a folder through the camera service.
    [Collection("LogFacade.LogManager")]
    public class SampleReaderPluginTests
    {
    
        // The sample reader's channel with the VPU format plays the pictures of the folder its settings name
        // through FileWatchFrameSource, each file (named with its time, DateTime.ToBinary after the first dot) given to
        // the server's main stream as one JPEG picture, in the order and at the spacing of their times.
        [Fact]
        public void SampleReaderChannelPlaysTheFoldersTimedPictures()
        {
            var dir = Path.Combine(Path.GetTempPath(), "sample-reader-plugin-samples-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var pictures = new[]
            {
                new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 },
                new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 3, 4, 0xFF, 0xD9 },
            };
            var start = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            File.WriteAllBytes(Path.Combine(dir, "cam." + start.AddMilliseconds(40).ToBinary()), pictures[1]);
            File.WriteAllBytes(Path.Combine(dir, "cam." + start.ToBinary()), pictures[0]);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(PluginHostTests.SampleReaderType), Ip = "127.0.0.1",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.VPU, AdditionalParams = dir },
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 2; }, 10000));
                Assert.IsType<FileWatchFrameSource>(driver);
                lock (frames)
                    for (int i = 0; i < 2; i++)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[i].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[i].Frame);
                        var data = frames[i].Frame.UndecodedRefData;
                        Assert.Equal(pictures[i], data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                    }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                Directory.Delete(dir, true);
            }
        }
    }
}
