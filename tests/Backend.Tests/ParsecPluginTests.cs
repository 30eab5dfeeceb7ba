using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommonTools.DataQueue;
using ExternalSystemDataSync.Common;
using Gardalor;
using Gardalor.Events;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using ParsecIntegrationService;
using ParsecOnvifService;
using Xunit;

namespace Backend.Tests
{
    // 072's Parsec plug-in, registered through the server's plug-in host, against the stand-in integration service
    // (stubs/ParsecIntegrationService) and ONVIF service (stubs/ParsecOnvifService) on 127.0.0.1. Its processor,
    // attached to a channel, opens a session on the integration service and raises the events of the channel's chosen
    // doors as the channel's ParsecEvent. Its event receivers (the processor's source of events): a channel's receivers
    // context, made by the receivers manager from the plug-in's settings, opens a session on the integration service,
    // polls its resolved events and hands on those of the channel's doors; the manager shares one ParsecEventReceiver
    // (the domain receiver, started on the integration service client) among the channels of a domain, each channel's
    // context handing on its own doors' events, and a channel's release leaves the receiver running for the others.
    // Two-factor verification: with it on for the channel, the processor subscribes to the access-control system's
    // ONVIF events; a request of the channel's access point is answered Denied while no face was recognized, and
    // Granted once the channel's face recognition comes. The settings' ONVIF connection test, the face sync's provider
    // (the domain's org units and persons), and the DeviceServiceResolver's GetServices with IncludeCapability (an
    // element the ONVIF schema requires), against OnvifPluginTests' stand-in camera (127.0.0.1, port 0).
    public class ParsecPluginTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly BlockingCollection<object> _messages = new BlockingCollection<object>();

        private void OnMessage(object message) => _messages.Add(message);

        private static object Get(object o, string name) => o.GetType().GetProperty(name, Any).GetValue(o);

        [Fact]
        public void TheServicesEventsOfTheChannelsDoorsReachTheChannel()
        {
            PluginFactory.GetDeviceRegistry(); // loads the plug-in, which sets up its log (ParsecLogger)
            var asm = typeof(ParsecIntegrationServer).Assembly;
            Type T(string name) => asm.GetType("ParsecPlugin." + name, true);
            using (var service = new ParsecIntegrationServer())
            {
                service.AddDomain("SYSTEM", "parsec", "secret");
                var door = Guid.NewGuid();

                var general = Activator.CreateInstance(T("Settings.GeneralSettings.ParsecGeneralConnectionSettings"), true);
                general.GetType().GetProperty("Address").SetValue(general, "127.0.0.1");
                general.GetType().GetProperty("Port").SetValue(general, (ushort)service.Port);
                var domains = Array.CreateInstance(T("Settings.GeneralSettings.DomainConnectionSettings"), 1);
                domains.SetValue(Activator.CreateInstance(domains.GetType().GetElementType(), "SYSTEM", "parsec", "secret"), 0);
                general.GetType().GetProperty("ConnectionSettingsToDomains").SetValue(general, domains);
                var channel = Activator.CreateInstance(T("Settings.ChannelSpecificSettings.ParsecChannelSpecificSettings"), true);
                ((IDictionary)Get(channel, "DomainNameDeviceIdsDictionary"))["SYSTEM"] = new List<Guid> { door };

                var create = T("ParsecEventMessagesReceiversManager").GetMethod("CreateReceiversContextAsync", Any);
                var task = (Task)create.Invoke(null, new[] { general, channel, CancellationToken.None });
                var context = (IDisposable)task.GetType().GetProperty("Result").GetValue(task);
                var received = context.GetType().GetEvent("MessageReceived", Any);
                received.GetAddMethod(true).Invoke(context, new object[] {
                    Delegate.CreateDelegate(received.EventHandlerType, this, GetType().GetMethod("OnMessage", Any)) });
                using (context)
                {
                    // Raised once the handler is attached: the receiver's first poll may come before it, and what it
                    // reads then goes to no handler and is not read again.
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", Guid.NewGuid(), "Gate 2", "Ivanov I.");
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", door, "Turnstile 1", "Petrov P.");
                    Assert.True(_messages.TryTake(out var message, 30000));
                    Assert.Equal(door, Get(message, "EventSourceId"));
                    Assert.Equal("Turnstile 1", Get(message, "EventSource"));
                    Assert.Equal(590144, Get(message, "EventCode"));
                    Assert.Equal("ACCESS_GRANTED", Get(message, "EventType"));
                    Assert.Equal("Petrov P.", Get(message, "Subject"));
                    Assert.Equal(1, service.OpenSessions);
                }
            }
        }

        internal sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame { add { } remove { } }
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
        }

        private static Type T(string name) => typeof(PluginFactory).Assembly.GetType("ParsecPlugin." + name, true);

        private static void WaitFor(Func<bool> condition, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
                Thread.Sleep(100);
        }

        [Fact]
        public void AnAccessPointsRequestIsDeniedWithoutAFaceAndGrantedWithIt()
        {
            var processorId = new Guid("296D3C81-AEFB-4B1C-9743-9ED1870BA5B6");
            using (var service = new ParsecIntegrationServer())
            using (var onvif = new ParsecOnvifServer())
            {
                service.AddDomain("SYSTEM", "parsec", "secret");
                var general = Activator.CreateInstance(T("Settings.GeneralSettings.ParsecGeneralConnectionSettings"), true);
                general.GetType().GetProperty("Address").SetValue(general, "127.0.0.1");
                general.GetType().GetProperty("Port").SetValue(general, (ushort)service.Port);
                general.GetType().GetProperty("OnvifPort").SetValue(general, onvif.Port);
                general.GetType().GetProperty("OnvifUserName").SetValue(general, "operator");
                general.GetType().GetProperty("OnvifPassword").SetValue(general, "secret");
                var domains = Array.CreateInstance(T("Settings.GeneralSettings.DomainConnectionSettings"), 1);
                domains.SetValue(Activator.CreateInstance(domains.GetType().GetElementType(), "SYSTEM", "parsec", "secret"), 0);
                general.GetType().GetProperty("ConnectionSettingsToDomains").SetValue(general, domains);
                var channelSettings = Activator.CreateInstance(T("Settings.ChannelSpecificSettings.ParsecChannelSpecificSettings"), true);
                var verification = Activator.CreateInstance(T("Onvif.FaceRecognitionChannelSettings.OnvifChannelSettings"), true);
                verification.GetType().GetProperty("IsTwoFactorVerificationEnabled").SetValue(verification, true);
                verification.GetType().GetProperty("AccessPointsIds").SetValue(verification, new List<string> { "door-1" });
                channelSettings.GetType().GetProperty("FaceRecognitionChannelSettings").SetValue(channelSettings, verification);

                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
                {
                    var receiver = new ServerEventReceiver(channel.ChannelId);
                    channel.EventReceiver = receiver;
                    receiver.Start();
                    channel.AttachEventQueue(Guid.NewGuid(), new DataQueue<CoreEvent>(100));
                    channel.StartEventsProcessing();
                    channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = general, channelSpecificSettings = channelSettings });
                    WaitFor(() => onvif.Subscriptions > 0, 30000);
                    Assert.True(onvif.Subscriptions > 0);

                    onvif.RaiseEvent("tns1:AccessControl/Request/Credential", "door-1", "card-7");
                    WaitFor(() => onvif.Decisions.Count > 0, 30000);
                    Assert.Equal(Tuple.Create("door-1", "card-7", "Denied"), Assert.Single(onvif.Decisions));

                    var face = new FaceVACSPlugin.FaceRecognizedEvent(DateTime.Now, Guid.NewGuid(), new byte[0]);
                    receiver.GenerateEvent(CoreEvent.CreateChannelEvent(channel.ChannelId, face, null, EventCategories.None));
                    WaitFor(() => onvif.Decisions.Count > 1, 30000);
                    Assert.Equal(Tuple.Create("door-1", "card-7", "Granted"), onvif.Decisions.Skip(1).Single());
                }
                // The channel's end stops the processor, which releases the shared ONVIF events client.
                var holder = typeof(CommonTools.Tools.SharedResource.SharedResourceHolder<,,>)
                    .MakeGenericType(T("Onvif.IAccessControlClient"), T("Onvif.OnvifConnectionSettings"), T("Onvif.SharedResourceHolderSettings"))
                    .GetField("Instance").GetValue(null);
                Assert.Equal(0, holder.GetType().GetProperty("ConsumersCount").GetValue(holder));
            }
        }

        private static object _captured;

        private static void Capture<TValue>(TValue value) => _captured = value;

        // The general settings' ONVIF connection test (the settings screen's view model, as the screen makes it): it
        // asks the device service for the access-control service and lists its access points, which the face
        // recognition channel settings offer.
        [Fact]
        public void TheOnvifConnectionTestListsTheSystemsAccessPoints()
        {
            using (var onvif = new ParsecOnvifServer())
            {
                onvif.AddAccessPoint("door-1", "Turnstile 1");
                onvif.AddAccessPoint("door-2", "Gate 2");
                var general = Activator.CreateInstance(T("Settings.GeneralSettings.ParsecGeneralConnectionSettings"), true);
                general.GetType().GetProperty("Address").SetValue(general, "127.0.0.1");
                general.GetType().GetProperty("OnvifPort").SetValue(general, onvif.Port);
                general.GetType().GetProperty("OnvifUserName").SetValue(general, "operator");
                general.GetType().GetProperty("OnvifPassword").SetValue(general, "secret");
                var settingsVm = (IDisposable)Activator.CreateInstance(T("Settings.GeneralSettings.ParsecGeneralSettingsViewModel"),
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                    null, new[] { general }, null);
                try
                {
                    var onvifVm = settingsVm.GetType().GetProperty("OnvifConnectionSettingsVm").GetValue(settingsVm);
                    var notify = onvifVm.GetType().GetEvent("NotifyInfoCommandCreator");
                    _captured = null;
                    notify.AddEventHandler(onvifVm, Delegate.CreateDelegate(notify.EventHandlerType,
                        typeof(ParsecPluginTests).GetMethod("Capture", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                            .MakeGenericMethod(T("AccessPointList"))));
                    ((System.Windows.Input.ICommand)onvifVm.GetType().GetProperty("TestOnvifConnectionCommand").GetValue(onvifVm)).Execute(null);
                    Func<string> status = () => onvifVm.GetType().GetProperty("OnvifConnectionTestStatus").GetValue(onvifVm).ToString();
                    WaitFor(() => status() != "NotTested", 30000);
                    Assert.Equal("TestSuccessful", status());
                    var points = ((System.Collections.IEnumerable)_captured.GetType().GetProperty("AccessPoints").GetValue(_captured)).Cast<object>()
                        .Select(p => p.GetType().GetProperty("Id").GetValue(p) + "=" + p.GetType().GetProperty("Name").GetValue(p)).ToList();
                    Assert.Equal(new[] { "door-1=Turnstile 1", "door-2=Gate 2" }, points);
                }
                finally
                {
                    settingsVm.Dispose();
                    _captured = null;
                }
            }
        }

        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static object Field(object o, string name) => o.GetType().GetField(name, AnyInstance).GetValue(o);

        [Fact]
        public void AnEventOfAChosenDoorBecomesTheChannelsParsecEvent()
        {
            var processorId = new Guid("296D3C81-AEFB-4B1C-9743-9ED1870BA5B6");
            Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));
            using (var service = new ParsecIntegrationServer())
            {
                service.AddDomain("SYSTEM", "parsec", "secret");
                var door = Guid.NewGuid();

                var general = Activator.CreateInstance(T("Settings.GeneralSettings.ParsecGeneralConnectionSettings"), true);
                general.GetType().GetProperty("Address").SetValue(general, "127.0.0.1");
                general.GetType().GetProperty("Port").SetValue(general, (ushort)service.Port);
                var domains = Array.CreateInstance(T("Settings.GeneralSettings.DomainConnectionSettings"), 1);
                domains.SetValue(Activator.CreateInstance(domains.GetType().GetElementType(), "SYSTEM", "parsec", "secret"), 0);
                general.GetType().GetProperty("ConnectionSettingsToDomains").SetValue(general, domains);
                var channelSettings = Activator.CreateInstance(T("Settings.ChannelSpecificSettings.ParsecChannelSpecificSettings"), true);
                var doors = (IDictionary)channelSettings.GetType().GetProperty("DomainNameDeviceIdsDictionary").GetValue(channelSettings);
                doors["SYSTEM"] = new List<Guid> { door };

                var events = new DataQueue<CoreEvent>(100);
                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
                {
                    channel.AttachEventQueue(Guid.NewGuid(), events);
                    channel.StartEventsProcessing();
                    channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = general, channelSpecificSettings = channelSettings });
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", Guid.NewGuid(), "Gate 2", "Ivanov I.");
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", door, "Turnstile 1", "Petrov P.");
                    CoreEvent e = null;
                    var watch = Stopwatch.StartNew();
                    while (e?.RawEvent?.GetType().FullName != "ParsecPlugin.EventReceiving.ParsecEvent" && watch.ElapsedMilliseconds < 60000)
                        e = events.Dequeue(1000);
                    Assert.Equal("ParsecPlugin.EventReceiving.ParsecEvent", e?.RawEvent?.GetType().FullName);
                    Assert.Equal(channel.ChannelId, e.ChannelId);
                    Assert.Equal("Turnstile 1", Field(e.RawEvent, "EventSource"));
                    Assert.Equal("Petrov P.", Field(e.RawEvent, "Subject"));
                    Assert.Equal(590144, Field(e.RawEvent, "EventCode"));
                    Assert.Equal("ACCESS_GRANTED", Field(e.RawEvent, "EventType"));
                }
            }
        }

        [Fact]
        public void TheRegisteredFaceProviderListsTheDomainsOrgUnitsAsGroups()
        {
            var parsecSystemId = new Guid("A64D2A4C-867B-459F-94C3-9BE0F45681C8");
            var factory = PluginFactory.GetDeviceRegistry().FaceProviderFactories[parsecSystemId];
            using (var service = new ParsecIntegrationServer())
            {
                service.AddDomain("SYSTEM", "parsec", "secret");
                var root = Guid.NewGuid();
                var staff = Guid.NewGuid();
                service.AddOrgUnit("SYSTEM", root, "Company", Guid.Empty);
                service.AddOrgUnit("SYSTEM", staff, "Staff", root);
                var syncId = Guid.NewGuid();
                var json = "{\"secure\":false,\"host\":\"127.0.0.1\",\"port\":" + service.Port +
                           ",\"login\":\"parsec\",\"password\":\"secret\",\"domain\":\"SYSTEM\"}";
                var provider = factory.CreateConnectionAsync(json, syncId).Result;
                try
                {
                    Assert.Equal(2, provider.GetGroupsCountAsync().Result);
                    var groups = new List<Gardalor.ExternalSystemSync.ExternalGroupDescription>(provider.GetGroupsAsync(0, 100).Result);
                    Assert.Equal(2, groups.Count);
                    Assert.Equal(staff.ToString(), groups[1].ExternalId);
                    Assert.Equal("Staff", groups[1].Name);
                    Assert.Equal(syncId.ToString(), groups[1].ExternalSystemId);
                    Assert.Equal(1, service.OpenSessions);
                }
                finally
                {
                    provider.Dispose();
                }
            }
        }

        // 072's Parsec face sync: the face provider the Parsec plug-in registers lists the domain's persons (those with a
        // schedule fix of type 8 left out) from the org unit hierarchy with persons, and a person with photo and org
        // unit, and finds the org unit.
        [Fact]
        public void TheRegisteredParsecFaceProviderListsTheDomainsPersons()
        {
            var factory = PluginFactory.GetDeviceRegistry().FaceProviderFactories[new Guid("A64D2A4C-867B-459F-94C3-9BE0F45681C8")];
            using (var service = new ParsecIntegrationService.ParsecIntegrationServer())
            {
                service.AddDomain("SYSTEM", "parsec", "secret");
                var staff = Guid.NewGuid();
                service.AddOrgUnit("SYSTEM", staff, "Staff", Guid.Empty);
                var ivan = new ParsecIntegrationService.ParsecIntegrationServer.Person
                    { Domain = "SYSTEM", Id = Guid.NewGuid(), FirstName = "Ivan", LastName = "Petrov", MiddleName = "S", OrgId = staff, Photo = new byte[] { 9, 8 } };
                var fixedOne = new ParsecIntegrationService.ParsecIntegrationServer.Person
                    { Domain = "SYSTEM", Id = Guid.NewGuid(), FirstName = "Oleg", LastName = "Sidorov", OrgId = staff, ScheduleFixTypes = new[] { 8 } };
                service.AddPerson(ivan);
                service.AddPerson(fixedOne);
                var json = "{\"secure\":false,\"host\":\"127.0.0.1\",\"port\":" + service.Port +
                           ",\"login\":\"parsec\",\"password\":\"secret\",\"domain\":\"SYSTEM\"}";
                var provider = factory.CreateConnectionAsync(json, Guid.NewGuid()).Result;
                try
                {
                    Assert.Equal(1, provider.GetPersonsCountAsync().Result);
                    var person = Assert.Single(provider.GetPersonsAsync(0, 100).Result);
                    Assert.Equal(ivan.Id.ToString(), person.ExternalId);
                    Assert.Equal("Petrov", person.SecondName);
                    var withPhoto = provider.FindPersonWithPhotoByIdAsync(ivan.Id.ToString()).Result;
                    Assert.Equal(new[] { staff.ToString() }, withPhoto.ExternalGroupsIds);
                    Assert.Equal(new[] { Convert.ToBase64String(new byte[] { 9, 8 }) }, withPhoto.FaceImagesInBase64);
                    Assert.Null(provider.FindPersonWithPhotoByIdAsync(fixedOne.Id.ToString()).Result);
                    Assert.Equal("Staff", provider.FindGroupByIdAsync(staff.ToString()).Result.Name);
                }
                finally
                {
                    provider.Dispose();
                }
            }
        }

        private sealed class Sink
        {
            public readonly BlockingCollection<object> Messages = new BlockingCollection<object>();

            public void Add(object message) => Messages.Add(message);
        }

        private static IDisposable CreateContext(object general, Guid door, Sink sink)
        {
            var channel = Activator.CreateInstance(T("Settings.ChannelSpecificSettings.ParsecChannelSpecificSettings"), true);
            ((IDictionary)Get(channel, "DomainNameDeviceIdsDictionary"))["SYSTEM"] = new List<Guid> { door };
            var create = T("ParsecEventMessagesReceiversManager").GetMethod("CreateReceiversContextAsync", Any);
            var task = (Task)create.Invoke(null, new[] { general, channel, CancellationToken.None });
            var context = (IDisposable)task.GetType().GetProperty("Result").GetValue(task);
            var received = context.GetType().GetEvent("MessageReceived", Any);
            received.GetAddMethod(true).Invoke(context, new object[] {
                Delegate.CreateDelegate(received.EventHandlerType, sink, typeof(Sink).GetMethod("Add")) });
            return context;
        }

        [Fact]
        public void TheChannelsOfADomainShareOneReceiverThatOutlivesAReleasedChannel()
        {
            PluginFactory.GetDeviceRegistry(); // loads the plug-in, which sets up its log (ParsecLogger)
            using (var service = new ParsecIntegrationServer())
            {
                service.AddDomain("SYSTEM", "parsec", "secret");
                var general = Activator.CreateInstance(T("Settings.GeneralSettings.ParsecGeneralConnectionSettings"), true);
                general.GetType().GetProperty("Address").SetValue(general, "127.0.0.1");
                general.GetType().GetProperty("Port").SetValue(general, (ushort)service.Port);
                var domains = Array.CreateInstance(T("Settings.GeneralSettings.DomainConnectionSettings"), 1);
                domains.SetValue(Activator.CreateInstance(domains.GetType().GetElementType(), "SYSTEM", "parsec", "secret"), 0);
                general.GetType().GetProperty("ConnectionSettingsToDomains").SetValue(general, domains);

                Guid doorA = Guid.NewGuid(), doorB = Guid.NewGuid();
                Sink sinkA = new Sink(), sinkB = new Sink();
                IDisposable contextA = null, contextB = null;
                try
                {
                    contextA = CreateContext(general, doorA, sinkA);
                    contextB = CreateContext(general, doorB, sinkB);
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", doorA, "Gate A", "Ivanov I.");
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", doorB, "Gate B", "Petrov P.");
                    Assert.True(sinkA.Messages.TryTake(out var a, 30000));
                    Assert.True(sinkB.Messages.TryTake(out var b, 30000));
                    Assert.Equal(doorA, Get(a, "EventSourceId"));
                    Assert.Equal(doorB, Get(b, "EventSourceId"));
                    Assert.Equal(1, service.OpenSessions);

                    contextA.Dispose();
                    contextA = null;
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", doorA, "Gate A", "Sidorov S.");
                    service.RaiseEvent("SYSTEM", 590144, "ACCESS_GRANTED", doorB, "Gate B", "Smirnov S.");
                    Assert.True(sinkB.Messages.TryTake(out b, 30000));
                    Assert.Equal("Smirnov S.", Get(b, "Subject"));
                    Assert.Equal(0, sinkA.Messages.Count);
                    Assert.Equal(1, service.OpenSessions);
                }
                finally
                {
                    contextA?.Dispose();
                    contextB?.Dispose();
                }
            }
        }

        // 072's DeviceServiceResolver asks the services with their capabilities and gives the events service's path on
        // its own address.
        [Fact]
        public void ParsecDeviceServiceResolverAsksServicesWithCapabilities()
        {
            var answers = new Dictionary<string, string>
            {
                ["GetServices"] = "<GetServicesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Service><Namespace>http://www.onvif.org/ver10/events/wsdl"
                    + "</Namespace><XAddr>{0}/onvif/events</XAddr></Service></GetServicesResponse>",
            };
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, answers, 0);
            try
            {
                string xaddr = "http://127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port;
                var type = typeof(NetworkDeviceBase).Assembly.GetType("DeviceServiceResolver", true);
                var resolver = Activator.CreateInstance(type, xaddr);
                var task = (Task<string>)type.GetMethod("GetEventsUrlAsync").Invoke(resolver, null);
                Assert.True(task.Wait(TimeSpan.FromSeconds(30)), "no answer");

                Assert.Equal(xaddr + "/onvif/events", task.Result);
                string services = OnvifPluginTests.Body(requests, "GetServices");
                Assert.True(Regex.IsMatch(services, @"<(\w+:)?IncludeCapability[^>]*>true</"), services);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
