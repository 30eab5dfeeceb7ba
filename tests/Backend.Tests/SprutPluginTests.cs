using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Sprut plug-in (006 SprutDevicePlugin) loaded by the server's plug-in host: a channel of its SR-series type
    // streaming sound from a stand-in device on 127.0.0.1 through the type's driver.
    [Collection("LogFacade.LogManager")]
    public class SprutPluginTests
    {
        // The Sprut SR-series type (006 SprutDevicePlugin) keeps its sound port under key 9930; its SprutAudioProvider
        // asks the device for channel 0 on it, hands the 16-bit 8 kHz PCM it reads to the server's main sound stream and
        // a placeholder picture to the main video stream.
        [Fact]
        public void SprutChannelStreamsTheDevicesPcmSoundAndAPlaceholderPicture()
        {
            var sprut = new Guid("7C90A9E7-2EC9-4B66-83E8-4041CE6C8383");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Sprut SR - series", registry.DevTypes[sprut].DevTypeBrandName + " " + registry.DevTypes[sprut].DevTypeModelName);

            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            string asked = null;
            new Thread(() =>
            {
                try
                {
                    using (var client = device.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        asked = new StreamReader(stream).ReadLine();
                        var pcm = new byte[1600];
                        for (int i = 0; i < 50; i++)
                        {
                            stream.Write(pcm, 0, pcm.Length);
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener or the driver closed the connection
            }) { IsBackground = true }.Start();

            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "sound", DevTypeId = sprut, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 9930, new ExternalNetworkPortInfo(((IPEndPoint)device.LocalEndpoint).Port, true) } }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            cameraService.StartStream(ChannelStreamTypes.SoundMainStream);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<SprutAudioProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    lock (frames) return frames.Any(f => f.StreamType == ChannelStreamTypes.SubStreamA) &&
                        frames.Any(f => f.StreamType == ChannelStreamTypes.SoundMainStream);
                }, 10000));
                Assert.Equal("channel=0", asked);
                lock (frames)
                {
                    var sound = Assert.IsType<Gardalor.Frames.Sound.RawPCMFrame>(frames.First(f => f.StreamType == ChannelStreamTypes.SoundMainStream).Frame);
                    Assert.Equal(new[] { 8000, 16, 1 }, new[] { sound.SamplesPerSecond, sound.BitsPerSample, sound.Channels });
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                device.Stop();
            }
        }
    }
}
