using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using AcsNetworkServer;
using CalraTec;
using CommonTools.DataQueue;
using ExternalSystemDataSync.Common;
using Gardalor;
using Gardalor.ExternalSystemSync;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MiteNo;
using SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter;
using Xunit;

namespace Backend.Tests
{
    // The RusGuard access-control integration (024). Its plug-in (MiteNoDefenition, loaded by PluginFactory) registers
    // its event processor, which a channel starts with the integration's general settings: its events monitor connects
    // to the server's network service (a stand-in on 127.0.0.1), reads the newest event and then hands on each event
    // the server logs after it; the channel's filter passes or drops it and the channel raises the integration's event.
    // The face provider factory the plug-in registers for the external system connects, with the integration's general
    // settings as the host hands them (JSON), to the same service and lists its employee groups (the tree, flattened)
    // and employees, and a person with the person's groups (up to the top one) and photos. The access-control server's
    // CAN converter entities: a network converter as the server sends it (its address a USB converter's, its gateway
    // the framework's IPAddress fields) reads through the contracts: the address kind is the converter file's
    // UsbCanConverterAddress and the gateway the proxy's IPAddress contract (renamed apart from the framework's class,
    // its wire name kept). The settings window's connection test.
    public class RusGuardTests
    {
        private sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame { add { } remove { } }
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ChannelRaisesTheEventsTheServerLogsAfterItsProcessorStarted()
        {
            var processorId = new Guid("0605D2FD-CA0A-49B2-9B52-82A6A30FA1A0");
            Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));
            Assert.Contains(typeof(RusGuardEvent), PluginFactory.GetDeviceRegistry().ExternalEventTypes);
            Assert.IsType<MiteNo.FaceProviderFactory>(PluginFactory.GetDeviceRegistry().FaceProviderFactories[MiteNoDefenition.FaceSyncId]);
            using (var server = new NetworkServer(FreePort()))
            {
                server.Add(new LogMessage { LogMessageType = LogMsgType.Information, Message = "before" });
                var settings = new RusGuardGeneralSettings { ServerPath = server.Url, UserName = "Admin", Password = "" };
                var events = new DataQueue<CoreEvent>(100);
                try
                {
                    using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
                    {
                        channel.AttachEventQueue(Guid.NewGuid(), events);
                        channel.StartEventsProcessing();
                        channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = settings, channelSpecificSettings = new RusGuardChannelSettings() });
                        var deadline = DateTime.UtcNow.AddSeconds(30);
                        while (server.EventPolls == 0 && DateTime.UtcNow < deadline)
                            Thread.Sleep(20);
                        Assert.Equal(1, server.SessionCount);

                        server.Add(new LogMessage { LogMessageType = LogMsgType.Alarm, Message = "door forced", DriverName = "Door 1" });
                        var raised = Assert.IsType<RusGuardEvent>(events.Dequeue(30000).RawEvent);
                        Assert.Contains("Alarm Door 1, door forced", raised.GetDescription(null).ToString());
                    }

                    var message = new LogMessage { LogMessageType = LogMsgType.Alarm, Message = "door forced", DriverName = "Door 1" };
                    var channelSettings = new RusGuardChannelSettings();
                    channelSettings.MsgTypeFilterSettings.AllowAllEvents = false;
                    channelSettings.MsgTypeFilterSettings.AllowedLogMsgTypes.Add((int)LogMsgType.Error);
                    Assert.False(new MultipurposeMessageFilter(channelSettings).VerifyMessage(message));
                }
                finally
                {
                    RusGuardClientSingleton.GetEventsMonitor(settings, null).Dispose();
                }
                Assert.Equal(0, server.SessionCount);
            }
        }

        // Message type filter settings saved before the allow-all field existed (the two lists alone) read back letting
        // every event through, as new settings do.
        [Serializable]
        private sealed class OlderMsgTypeFilterSettings
        {
            private List<int> _allowedLogMsgTypes = new List<int>();
            private List<int> _allowedMsgSubTypes = new List<int>();
        }

        private sealed class OlderMsgTypeFilterSettingsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                return typeName.EndsWith("OlderMsgTypeFilterSettings") ? typeof(MsgTypeFilterSettings) : null;
            }
        }

        [Fact]
        public void FilterSettingsSavedWithoutTheAllowAllFieldLetEveryEventThrough()
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, new OlderMsgTypeFilterSettings());
                stream.Position = 0;
                formatter.Binder = new OlderMsgTypeFilterSettingsBinder();
                var settings = (MsgTypeFilterSettings)formatter.Deserialize(stream);
                Assert.True(settings.AllowAllEvents);
            }
        }

        private const string Ns = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter";

        [Fact]
        public void LanConverterFromServerReadsAddressAndGateway()
        {
            var xml = "<LanCanConverter xmlns=\"" + Ns + "\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                      "<Address><Tag>Usb</Tag><UsbCanConverterAddress><Channel>2</Channel>" +
                      "<SerialNumber>A5-0042</SerialNumber></UsbCanConverterAddress></Address>" +
                      "<ControllerPort>7000</ControllerPort>" +
                      "<Gateway xmlns:n=\"http://schemas.datacontract.org/2004/07/System.Net\">" +
                      "<n:m_Address>167880896</n:m_Address><n:m_Family>InterNetwork</n:m_Family>" +
                      "<n:m_HashCode>0</n:m_HashCode><n:m_Numbers i:nil=\"true\"/><n:m_ScopeId>0</n:m_ScopeId></Gateway>" +
                      "</LanCanConverter>";

            var serializer = new DataContractSerializer(typeof(LanCanConverter));
            LanCanConverter converter;
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                converter = (LanCanConverter)serializer.ReadObject(stream);

            Assert.Equal(CanConverterAddress.TagEnum.Usb, converter.Address.Tag);
            Assert.Equal("A5-0042", converter.Address.UsbCanConverterAddress.SerialNumber);
            Assert.Equal(2, converter.Address.UsbCanConverterAddress.Channel);
            Assert.Equal(7000, converter.ControllerPort);
            Assert.Equal(167880896L, converter.Gateway.m_Address);
            Assert.Equal(System.Net.Sockets.AddressFamily.InterNetwork, converter.Gateway.m_Family);
        }

        private static IExternalFaceProvider Connect(NetworkServer server)
        {
            var factory = PluginFactory.GetDeviceRegistry().FaceProviderFactories[MiteNoDefenition.FaceSyncId];
            var settings = new RusGuardGeneralSettings { ServerPath = server.Url, UserName = "Admin", Password = "" };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
            var provider = factory.CreateConnectionAsync(json, Guid.NewGuid());
            Assert.True(provider.Wait(30000));
            return provider.Result;
        }

        [Fact]
        public void FaceProviderReadsTheServersGroupsEmployeesAndPhotos()
        {
            using (var server = new NetworkServer(FreePort()))
            {
                var staff = new AcsEmployeeGroup { ID = "g2", Name = "Staff", EmployeeGroups = new AcsEmployeeGroup[0] };
                server.AddGroup(new AcsEmployeeGroup { ID = "g1", Name = "Office", EmployeeGroups = new[] { staff } });
                server.AddEmployee(new AcsEmployeeFull { ID = "e1", FirstName = "Ann", SecondName = "B", LastName = "Lee", EmployeeGroupID = "g2" },
                    new byte[] { 1, 2, 3 }, new byte[] { 4 });
                server.AddEmployee(new AcsEmployeeFull { ID = "e2", FirstName = "Bob", LastName = "Ray", EmployeeGroupID = "g1", IsRemoved = true });

                using (var provider = Connect(server))
                {
                    Assert.Equal(1, server.SessionCount);
                    Assert.Equal(1, provider.GetGroupsCountAsync().Result);
                    var groups = provider.GetGroupsAsync(0, 100).Result.ToList();
                    Assert.Equal(new[] { "g1", "g2" }, groups.Select(g => g.ExternalId));
                    Assert.Equal("Staff", groups[1].Name);

                    var persons = provider.GetPersonsAsync(0, 100).Result.ToList();
                    Assert.Equal("e1", Assert.Single(persons).ExternalId);
                    Assert.Equal("Lee", persons[0].SecondName);
                    Assert.Empty(provider.GetPersonsAsync(100, 100).Result);

                    var person = provider.FindPersonWithPhotoByIdAsync("e1").Result;
                    Assert.Equal(new[] { "g2", "g1" }, person.ExternalGroupsIds);
                    Assert.Equal(new[] { "AQID", "BA==" }, person.FaceImagesInBase64);
                    Assert.Equal(MiteNoDefenition.FaceSyncId.ToString(), person.ExternalSystemId);
                    Assert.Null(provider.FindPersonWithPhotoByIdAsync("e2").Result);
                }
                Assert.Equal(0, server.SessionCount);
            }
        }

        private sealed class Log : IMcLogger
        {
            public readonly List<string> Lines = new List<string>();
            public string Name { get { return "RusGuard"; } }
            private void Add(string line) { lock (Lines) Lines.Add(line); }
            public void LogInfo(string info) { Add(info); }
            public void LogError(string info) { Add(info); }
            public void LogException(Exception e, string info) { Add(info); }
            public void LogDebug(string info) { Add(info); }
            public void LogDebugException(Exception ex, string info) { Add(info); }
            public void LogInfoException(Exception ex, string info) { Add(info); }
        }

        // The settings window's connection test (GeneralSettingsViewModel's command runs RusGuardClient.TestConnectionAsync):
        // a session opens on the server; a port nothing listens on is "can't connect", written to the plug-in's log.
        [Fact]
        public void ConnectionTestTellsAReachableServerFromAClosedPort()
        {
            var log = new Log();
            using (var server = new NetworkServer(FreePort()))
            {
                var settings = new RusGuardGeneralSettings { ServerPath = server.Url, UserName = "Admin", Password = "" };
                var status = RusGuardClient.TestConnectionAsync(settings, log);
                Assert.True(status.Wait(30000));
                Assert.Equal(ConnectionStatus.Ok, status.Result);
                Assert.Equal(1, server.SessionCount);
            }
            var closed = new RusGuardGeneralSettings { ServerPath = "http://127.0.0.1:" + FreePort() + "/LNetworkServer/LNetworkService.svc" };
            var refused = RusGuardClient.TestConnectionAsync(closed, log);
            Assert.True(refused.Wait(30000));
            Assert.Equal(ConnectionStatus.CantConnect, refused.Result);
            Assert.Contains("Can't connect", Assert.Single(log.Lines));
        }

        [Fact]
        public void PersonAskedForBeforeTheGroupsWereReadIsAnExternalSystemError()
        {
            using (var server = new NetworkServer(FreePort()))
            {
                server.AddEmployee(new AcsEmployeeFull { ID = "e1", FirstName = "Ann", LastName = "Lee", EmployeeGroupID = "g1" });
                using (var provider = Connect(server))
                {
                    var error = Assert.Throws<AggregateException>(() => provider.FindPersonWithPhotoByIdAsync("e1").Wait(30000));
                    var external = Assert.IsType<ExternalSystemException>(error.InnerException);
                    Assert.IsType<KeyNotFoundException>(external.InnerException);
                }
            }
        }
    }
}
