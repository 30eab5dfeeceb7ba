using System;
using System.Collections.Generic;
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
    // Issues 29-31 (part omny30, session 30): the OMNY plug-in (MacroscopPlugin22, its own plug-in id) loaded by the
    // server's plug-in host; an OMNY PRO channel's inputs stream made through the registry as the server makes it, the
    // written OmnyDetectionSubStream reading a stand-in camera's Omny control port on 127.0.0.1 (its key 8000 mapped to
    // the stand-in's port) through the first-commit OMNY_DigitalInputsHelper.
    [Collection("LogFacade.LogManager")]
    public class Omny30Tests
    {
        [Fact]
        public void OmnyProInputsStreamRaisesTheInputTheControlPortReports()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Contains(registry.Plugins, p => p is MacroscopPlugin22);
            Assert.Equal("OMNY PRO|OMNY BASE|OMNY NVR|OMNY PRO v1", string.Join("|", new[]
            {
                MacroscopPlugin22.c_OmnyProString, MacroscopPlugin22.BaseDeviceTypeGuid, MacroscopPlugin22.NvrDeviceTypeGuid,
                MacroscopPlugin22.ProV1DeviceTypeGuid
            }.Select(id => registry.DevTypes[new Guid(id)].DevTypeModelName)));
            var pro = new Guid(MacroscopPlugin22.c_OmnyProString);

            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            var accepted = new List<TcpClient>();
            new Thread(() =>
            {
                try
                {
                    var client = camera.AcceptTcpClient();
                    lock (accepted) accepted.Add(client);
                    var stream = client.GetStream();
                    var raised = Encoding.ASCII.GetBytes("INNER:ALARM:INPORT:1:1\r\n");
                    stream.Write(raised, 0, raised.Length);
                    Thread.Sleep(200);
                    var dropped = Encoding.ASCII.GetBytes("INNER:ALARM:INPORT:1:0\r\n");
                    stream.Write(dropped, 0, dropped.Length);
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "omny-pro", DevTypeId = pro, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    IsIOProcessingOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>
                    {
                        { CommonPortNames.OmnyServicePort, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) }
                    }
                });
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
                {
                    var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (input != null)
                        lock (events) events.Add(input);
                };
                cameraService.StartStream(ChannelStreamTypes.IO);
                var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
                try
                {
                    Assert.IsType<MideDor.DevCon.OMNY.OmnyCam.Detection.OmnyDetectionSubStream>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.Level == 0); }, 10000));
                    lock (events) Assert.Equal("2=1,2=0", string.Join(",", events.Select(e => e.InputNumber + "=" + e.Level)));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                camera.Stop();
                lock (accepted) accepted.ForEach(c => c.Close());
            }
        }
    }
}
