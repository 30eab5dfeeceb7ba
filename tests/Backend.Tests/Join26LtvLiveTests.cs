using System;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part ltv26a, session 26): LTV drivers that stood aliased to other classes, now the plug-in's own
    // (006 LtvCameraPlugin.cs), made through the registry as the server's host registers them and driven against
    // DevAF3Tests' stand-in web camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Join26LtvLiveTests
    {
        private static Gardalor.IpDevices.Registration.CameraService Service(string typeId, DevAF3Tests.HttpCamera camera)
        {
            return (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid(typeId)].GetCameraService(camera.Connection(),
                new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = (VideoStreamFormats)3 } });
        }

        // The RTM-082's PTZ, StreamProviderFactory: the PSIA PTZ controller on the ISAPI root, so the PTZ channel is read
        // from /ISAPI/PTZ/channels/1 and the home position asked under it.
        [Fact]
        public void Rtm082PtzGoesHomeUnderTheIsapiRoot()
        {
            using (var camera = new DevAF3Tests.HttpCamera(line => line.StartsWith("GET ") ? "<PTZChannel><id>7</id></PTZChannel>" : "<ResponseStatus/>"))
            {
                var ptz = Service("BD78B69E-CA2B-4D13-BCB3-46CAE29DABB8", camera).PtzController;
                Assert.Equal("StreamProviderFactory", ptz.GetType().Name);
                ptz.Reinitialization();
                ptz.MoveToHome();

                lock (camera.Requests)
                {
                    Assert.StartsWith("GET /ISAPI/PTZ/channels/1 HTTP/1.1", camera.Requests[0]);
                    Assert.StartsWith("POST /ISAPI/PTZ/channels/7/homeposition/goto HTTP/1.1", camera.Requests[camera.Requests.Count - 1]);
                }
            }
        }

        // The Pro series' PTZ, PtzController8: a continuous pan asks action.fcgi's conmove with the speed set off the
        // 18000 centre, and Stop sends the centre on both axes.
        [Fact]
        public void ProSeriesPtzPansThroughActionFcgiAndStopsAtTheCentre()
        {
            using (var camera = new DevAF3Tests.HttpCamera(line => "OK"))
            {
                var ptz = Service("2E8EE912-12F6-4CF3-8145-1DCC47D78D38", camera).PtzController;
                Assert.IsType<PtzController8>(ptz);
                ptz.ContiniousMove(100, 0);
                ptz.Stop();

                lock (camera.Requests)
                {
                    Assert.Equal(2, camera.Requests.Count);
                    Assert.StartsWith("GET /cgi-bin/action.fcgi?api=set_setup.ptz.conmove&continue_pan_move=21500&continue_tilt_move=18000 ", camera.Requests[0]);
                    Assert.StartsWith("GET /cgi-bin/action.fcgi?api=set_setup.ptz.conmove&continue_pan_move=18000&continue_tilt_move=18000 ", camera.Requests[1]);
                }
            }
        }
        // The Pro series' MJPEG stream, BasicCameraStreamProvider (moved from MideDor.8.cs), as the type's device-parameter
        // hook hands it a format-1 stream: the codec settings read from action.fcgi and posted back with the JPEG quality
        // the compression level gives (50 of 0..100 -> 50), the frame rate (the camera's own, as the channel asks) left.
        [Fact]
        public void ProSeriesSetsTheMjpegQualityInTheCamerasCodecSettings()
        {
            int answered = 0;
            using (var camera = new DevAF3Tests.HttpCamera(line => Interlocked.Increment(ref answered) == 1 ? "resolution0=1280x720&fps0=25&jpegqual=80" : "OK"))
            {
                var subParams = new SubStreamParameters(StreamTypes.Main)
                {
                    StreamFormat = (VideoStreamFormats)1, IsUsingCamFrameRateSetting = true, CompressionLevel = 50, CompressionRange = new CompressionRange(0, 100),
                };
                Assert.True(PluginFactory.GetDeviceRegistry().DevTypes[new Guid("2E8EE912-12F6-4CF3-8145-1DCC47D78D38")]
                    .SetDeviceParameters(camera.Connection(), subParams));

                lock (camera.Requests)
                {
                    Assert.Equal(2, camera.Requests.Count);
                    Assert.EndsWith("\r\n\r\naction=get_setup&menu=video.codec", camera.Requests[0]);
                    Assert.EndsWith("\r\n\r\naction=set_setup&menu=video.codec&resolution0=1280x720&fps0=25&jpegqual=50", camera.Requests[1]);
                }
            }
        }
    }
}
