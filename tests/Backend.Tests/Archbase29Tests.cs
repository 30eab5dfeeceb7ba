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
    // Issues 29-31 (part archbase29, session 29): the Beward plug-in's BD-series archive plays through the first commit's
    // own BDSeriesArchiveSourceManager (on 003's ArchivePlaybackSource): the record files listed by storagemanagement.cgi,
    // each downloaded (BewardArchiveSearch on FileDownloadPipeline, HttpFragmentSource) from a stand-in web camera
    // (Dev5moTests) on 127.0.0.1 and read as AVI (Basic4Tests' file).
    [Collection("LogFacade.LogManager")]
    public class Archbase29Tests
    {
        [Fact]
        public void BdSeriesArchiveDownloadsTheListedRecordFileAndHandsOnItsFrame()
        {
            var start = DateTime.UtcNow.Date.AddDays(-1).AddHours(10);
            var local = start.ToLocalTime();
            // One key frame (SPS, PPS, IDR), its slice padded so that the file is over the listed size's five digits.
            byte[] frame = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84 }
                .Concat(Enumerable.Repeat((byte)0xFF, 10000)).ToArray();
            byte[] file = Basic4Tests.Avi(frame);
            string name = "A0_" + local.ToString("yyyyMMdd_HHmmss") + ".avi";
            string list = name + " " + start.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss") + " " + file.Length + "\r\n";
            var requests = new List<string>();
            var web = Dev5moTests.HttpCamera(path => path.StartsWith("/cgi-bin/admin/storagemanagement.cgi?action=list") ? System.Text.Encoding.ASCII.GetBytes(list)
                : path == "/cgi-bin/admin/storagemanagement.cgi?action=download&filename=" + name ? file : new byte[0], requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bd-archive", DevTypeId = new Guid("EB0442F7-99AE-40e1-B189-55B6F8D4282D"),
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(start, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("BDSeriesArchiveSourceManager", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", CopyOf(requests)));
                lock (frames)
                {
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    Assert.Equal(start, frames[0].Frame.TimeStamp);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                web.Stop();
            }
            var download = CopyOf(requests).First(r => r.Contains("action=download"));
            Assert.Contains("Authorization: Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("admin:secret")), download);
        }

        private static string[] CopyOf(List<string> requests)
        {
            lock (requests) return requests.ToArray();
        }
    }
}
