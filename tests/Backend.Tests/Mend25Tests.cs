using System;
using System.Collections.Generic;
using System.Net;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part mend25, session 25): the LTV RTM/GTVR recorder's outputs controller, RecordModeController
    // (006 RecordModeController.cs with its RecordModeWriter), takes output ids 1000-1004 as record-mode commands: it
    // reads the channel's PSIA record track from Dev5moTests' web camera on 127.0.0.1 and puts it back with the mode set.
    [Collection("LogFacade.LogManager")]
    public class Mend25Tests
    {
        [Fact]
        public void LtvRecorderOutput1002PutsTheTrackBackInEventRecordMode()
        {
            const string track = "<Track xmlns=\"urn:psialliance-org\"><TrackSchedule><ScheduleBlock><ScheduleAction>" +
                "<Actions><Record>true</Record><ActionRecordingMode>CMR</ActionRecordingMode></Actions></ScheduleAction>" +
                "</ScheduleBlock></TrackSchedule></Track>";
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => track, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var channel = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ltv", DevTypeId = new Guid("56D85A85-6E77-41CF-B6DC-A2299EEBB5FC"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                channel.GetDigitalOutputsController().SetOutput(1002, 1);
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.Matches(@"^GET /PSIA/ContentMgmt/record/track/\d*01 HTTP/", requests[0]);
                    Assert.StartsWith("PUT " + requests[0].Split(' ')[1] + " HTTP/", requests[1]);
                    Assert.Matches("<ActionRecordingMode[^>]*>EDR</ActionRecordingMode>", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
