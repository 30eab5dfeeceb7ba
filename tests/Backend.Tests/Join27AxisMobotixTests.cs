using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part axis27, session 27): the first-commit Axis drivers the Axis plug-in (AxisDevicePlugin) names,
    // joined in place of the aliases to other built classes: an M/P/Q channel made through the registry as the server
    // makes it, against Dev5moTests' stand-in web camera on 127.0.0.1: its PTZ (AxisPtzCamera, ptz.cgi) and its sound
    // slot (AxisAudioReceiveStream, receive.cgi singlepart with the codec off param.cgi).
    [Collection("LogFacade.LogManager")]
    public class Join27AxisMobotixTests
    {
        private static readonly Guid AxisMpq = new Guid(AxisDevicePlugin.AxisMxxxxDeviceGuid);

        private static ICameraServiceProvider Channel(TcpListener camera)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "axis", DevTypeId = AxisMpq, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "root", Password = "secret", IsPTZ = true, IsSoundOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        // The camera's ptz.cgi info lists the preset query and the continuous moves: the presets are read off
        // query=presetposall, one is gone to by its name, and a continuous move is sent as its two speeds.
        [Fact]
        public void MpqChannelsPtzGoesToAPresetByTheNameTheCameraListsAndMovesContinuously()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path =>
                path.Contains("info=1") ? "query=presetposall\r\ncontinuouspantiltmove=x,y\r\nrpan=x\r\n" :
                path.Contains("query=presetposall") ? "presetposno1=Door\r\npresetposno2=Gate\r\n" : "", requests);
            try
            {
                var ptz = ((CameraStreamProvider)Channel(camera)).GetPtzController();
                Assert.IsType<AxisPtzCamera>(ptz);
                ptz.Reinitialization();
                Assert.Equal(new[] { "Door", "Gate" }, ptz.GetPresetsNames());
                ptz.ContiniousMove(50, -20);
                ptz.SetPresetPosition(1);
                Func<string, bool> asked = tail => { lock (requests) return requests.Any(r => r.StartsWith("GET /axis-cgi/com/ptz.cgi?camera=1&" + tail + " ")); };
                Assert.True(SpinWait.SpinUntil(() => asked("gotoserverpresetname=Gate"), 10000), string.Join("|", requests.ToArray()));
                Assert.True(asked("continuouspantiltmove=50,-20"));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The sound slot: the camera's audio encoding read off param.cgi (G.711 here), then the singlepart receive.cgi
        // body handed on as mu-law frames of the sound slot (the server's SoundMainStream).
        [Fact]
        public void MpqChannelsSoundSlotReceivesTheSinglepartG711Sound()
        {
            var sound = Enumerable.Range(0, 320).Select(i => (byte)i).ToArray();
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => path.StartsWith("/axis-cgi/param.cgi")
                ? System.Text.Encoding.ASCII.GetBytes("root.Audio.A0.AudioEncoding=g711\r\nroot.Audio.A0.BitRate=64000\r\nroot.Audio.A0.SampleRate=8000\r\n")
                : sound, requests);
            var cameraService = Channel(camera);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SoundMainStream);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimarySecondary);
            try
            {
                Assert.IsType<AxisAudioReceiveStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SoundMainStream, frames[0].StreamType);
                    var data = Assert.IsType<RawG711UFrameEx>(frames[0].Frame).UndecodedRefData;
                    Assert.Equal(sound, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (requests)
                Assert.Contains(requests, r => r.StartsWith("GET /axis-cgi/audio/receive.cgi?httptype=singlepart "));
        }
    }
}
