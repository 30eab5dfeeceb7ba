using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part mp11, session 24): the Panasonic plug-in (MacroscopPlugin11) loaded by the server's plug-in
    // host; a Business (BB-/BL-/KX-) channel's MJPEG main stream through its driver PrimaryVideoStream2 (the first-commit
    // MjpegHttpStream: the camera's nph server-push JPEG resource), made through the registry as the server makes
    // it, from part dev24j's stand-in HTTP camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug111Tests
    {
        private static readonly Guid Business = new Guid("63081237-1B29-45be-B5E0-DDF569BC3DA0");

        private static readonly byte[] Picture = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };

        // The host registers the Panasonic types (the iPro type under its alternative id too); a Business channel's MJPEG
        // main stream asks the camera for /nphMotionJpeg at the stream's resolution, frame rate and quality and hands on each JPEG.
        [Fact]
        public void BusinessChannelStreamsTheCamerasNphMotionJpeg()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var type = registry.DevTypes[Business];
            Assert.Equal("Panasonic Business (BB-xxxxxx, BL-xxxx, KX-xxxxx)", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Contains(new Guid("3445663F-2027-42DC-A1B5-BF2BF83AF8BB"), registry.DevTypes[new Guid("E276C8AF-82EB-4525-86AF-61DF145D730F")].DeviceAlternativeGuids);

            var part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + Picture.Length + "\r\n\r\n")
                .Concat(Picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var requests = new List<string>();
            var camera = Dev24jTests.Camera(requests, "multipart/x-mixed-replace; boundary=myboundary", part,
                new[] { "GET /nphMotionJpeg?Resolution=320x240&Framerate=5&Quality=Standard HTTP/1.1" });
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "bb-hcm", DevTypeId = Business, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG, VideoResolution = new System.Drawing.Size(320, 240), LiveFrameRate = 5, CompressionLevel = 5 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MjpegHttpStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames)
                    {
                        var data = ((Gardalor.Frames.Video.RawMJPEGFrame)frames[1].Frame).UndecodedRefData;
                        Assert.Equal(Picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                    }
                    lock (requests) Assert.Equal("GET /nphMotionJpeg?Resolution=320x240&Framerate=5&Quality=Standard HTTP/1.1", requests[0]);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The Business type's PTZ controller (PanasonicPtzController, handed over as the service's PTZ) moves to a preset
        // through the camera-control CGI, numbering the presets from 1.
        [Fact]
        public void BusinessChannelsPtzMovesToThePresetThroughTheCameraControlCgi()
        {
            var requests = new List<string>();
            var camera = Md16Tests.Camera(requests);
            try
            {
                var conParams = new SecChannel { Id = Guid.NewGuid(), DevTypeId = Business, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret" }.ExtractConnectionParameters();
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[Business].GetCameraService(conParams,
                    new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG } });
                service.PtzController.SetPresetPosition(2);
                lock (requests) Assert.Equal(new[] { "GET /nphControlCamera?Direction=Preset&PresetOperation=Move&Data=3" }, requests.ToArray());
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
