using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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
    // Session 31 (part eventsout31): a camera's own event, as the live channel hands it on (Rawevents31Tests), reaching
    // the info channel's client: the server writes each channel event as one BinarySerializer object, the client's
    // executor reads it back through BinarySerializer.Deserialize5 (BinaryFormatter and the safe binder, Serial31Tests).
    [Collection("LogFacade.LogManager")]
    public class Eventsout31Tests
    {
        [Fact]
        public void CameraInputEventOfTheChannelReachesTheInfoChannelClient()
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

                var packet = new MemoryStream();
                BinarySerializer.Serialize(packet, e);
                packet.Position = 0;
                var read = Assert.IsType<CoreEvent>(BinarySerializer.Deserialize5(packet));
                Assert.Equal(chDef.Id, read.ChannelId);
                var input = Assert.IsType<InputSignalLevelChangedDeviceEvent>(read.RawEvent);
                Assert.Equal(1, input.InputNumber);
                Assert.Equal(((InputSignalLevelChangedDeviceEvent)e.RawEvent).Level, input.Level);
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
