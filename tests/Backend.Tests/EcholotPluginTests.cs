using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Echolot (006 Plugin.Echolot.cs) and HiQ (006 MideDor.HiQ.cs) plug-ins loaded by the server's plug-in host,
    // and a JPEG channel of each made through the registry as the server makes it, its main stream streaming from a
    // stand-in web camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class EcholotPluginTests
    {
        private static readonly Guid Echolot = new Guid(EcholotPlugin.EcholotSeriesGuid);

        internal static readonly Guid HiQ = new Guid(HiQPlugin.ModelGuid);

        [Fact]
        public void ServersPluginHostRegistersTheEcholotAndTheHiQTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Echolot 8,16,24,32-channel server", types[Echolot].DevTypeBrandName + " " + types[Echolot].DevTypeModelName);
            Assert.Equal("HiQ Series-xx10, xx13, xx20", types[HiQ].DevTypeBrandName + " " + types[HiQ].DevTypeModelName);
        }

        // The third channel of an Echolot server: EcholotSubStream asks the server for the JPEG of channel 2 (zero-based).
        [Fact]
        public void EcholotChannelStreamsTheJpegOfItsChannel()
        {
            var requests = StreamMainJpegChannel(Echolot, 3, typeof(EcholotSubStream), "/jpeg?channel=2");
            lock (requests) Assert.StartsWith("GET /jpeg?channel=2 ", requests[0]);
        }

        // A channel of the type with a JPEG main stream, started as the server starts it against a camera answering the
        // path with a JPEG; asserts the driver and the first frame, and gives the camera's requests.
        internal static List<string> StreamMainJpegChannel(Guid devType, int channelNum, Type driverType, string path)
        {
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(p => p == path ? jpeg : new byte[0], requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = devType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                ChannelNum = channelNum, IsMultiChannelServer = channelNum > 1, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.JPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Gardalor.Frames.RawFrame frame;
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    frame = frames[0].Frame;
                }
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame);
                Assert.Equal(jpeg, frame.UndecodedRefData.Buffer.Skip(frame.UndecodedRefData.Offset).Take(frame.UndecodedRefData.Length).ToArray());
                return requests;
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
