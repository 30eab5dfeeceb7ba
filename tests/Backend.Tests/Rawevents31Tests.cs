using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Session 31 (part rawevents31): a camera's own events (here its inputs) go from its camera service
    // (CameraStreamProvider.NewRawEvent) to the live channel's event queues as the channel's events: a channel of the PSIA
    // plug-in's type (DevPlug16Tests) made through the registry as the server makes it, its inputs stream (Psia_AlarmSubStream)
    // polling a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Rawevents31Tests
    {
        [Fact]
        public void CameraInputEventReachesTheChannelsEventQueueAsTheChannelsEvent()
        {
            var requests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) => "<IOPortStatusList xmlns=\"urn:psialliance-org\">" +
                "<IOPortStatus><id>1</id><ioPortType>input</ioPortType><ioState>active</ioState></IOPortStatus></IOPortStatusList>", requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "psia", DevTypeId = new Guid(PsiaCameraPlugin.PsiaDeviceTypeGuid), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var events = new DataQueue<CoreEvent>(100);
            var channel = new RealTimeCameraChannel(true) { CameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef), ChDef = chDef, ChannelId = chDef.Id };
            try
            {
                channel.AttachEventQueue(Guid.NewGuid(), events);
                channel.StartEventsProcessing();
                channel.StartReceivingFrames(ChannelStreamTypes.IO);
                CoreEvent e = null;
                var watch = Stopwatch.StartNew();
                while (!(e?.RawEvent is InputSignalLevelChangedDeviceEvent) && watch.ElapsedMilliseconds < 10000)
                    e = events.Dequeue(1000);
                Assert.True(e?.RawEvent is InputSignalLevelChangedDeviceEvent, string.Join("|", requests.ToArray()));
                Assert.Equal(chDef.Id, e.ChannelId);
                Assert.Equal(1, ((InputSignalLevelChangedDeviceEvent)e.RawEvent).InputNumber);
                Assert.NotNull(e.ChannelState);
                Assert.Equal(SystemInitiatorTypes.System, Assert.IsType<SystemInitiator>(e.EventInitiator).InitiatorType);
                Assert.Equal(EventCategories.None, e.EventCategory);
            }
            finally
            {
                var stream = ((CameraStreamProvider)channel.CameraService).GetStream(ChannelStreamTypes.IO);
                channel.StopEventsProcessing();
                LiveStreamStop.Await(channel.Dispose, stream);
                web.Stop();
            }
        }
    }
}
