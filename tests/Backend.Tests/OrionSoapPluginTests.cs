using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using CommonTools.DataQueue;
using ExternalSystemDataSync.Common;
using Gardalor;
using Gardalor.Events;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using ParsecIntegrationService;
using Xunit;

namespace Backend.Tests
{
    // 044's Orion plug-in (over Orion Pro's SOAP service; the stand-in stubs/OrionProSoap on 127.0.0.1), registered
    // through the server's plug-in host: its processor, attached to a channel, logs in, loads the sections, device
    // items and event types, polls the events and raises those of the channel's chosen readers as OrionEvent; its
    // two-factor verification opens the door for a face and a waiting card of one person. Its face sync: the face
    // provider the plug-in registers logs in to the SOAP service and lists its persons (the dismissed left out) and
    // companies as the external system's persons and groups. Its settings' connection test, and a wrong password.
    public class OrionSoapPluginTests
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

        private static object Make(string type, params object[] args)
        {
            return Activator.CreateInstance(typeof(PluginFactory).Assembly.GetType(type, true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        private static object Get(object o, string property) => o.GetType().GetProperty(property).GetValue(o);

        [Fact]
        public void AnEventOfAChosenReaderBecomesTheChannelsOrionEvent()
        {
            var processorId = new Guid("B8DB5BC2-3D5F-4C4E-8774-0F09238290D8");
            Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));
            using (var orion = new OrionProSoap.OrionProService())
            {
                orion.AddUser("operator", "secret");
                orion.AddSection(1, "Hall");
                orion.AddDeviceItem(7, "Reader 7", "READER");
                orion.AddDeviceItem(8, "Reader 8", "READER");
                orion.AddEventType(28, "Access granted", false);

                var general = Make("OrionPlugin.Settings.OrionGeneralSettings");
                general.GetType().GetProperty("Address").SetValue(general, orion.Address);
                general.GetType().GetProperty("Login").SetValue(general, "operator");
                general.GetType().GetProperty("Password").SetValue(general, "secret");
                var channelSettings = Make("OrionPlugin.Settings.OrionChannelSettings", new List<int> { 7 }, new List<int>(), new List<int>(), false);

                var events = new DataQueue<CoreEvent>(100);
                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
                {
                    channel.AttachEventQueue(Guid.NewGuid(), events);
                    channel.StartEventsProcessing();
                    channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = general, channelSpecificSettings = channelSettings });
                    // The processor starts its poller after its login and loads, looking back five seconds from then: the
                    // reader events are raised again, with new ids, each second until one comes through.
                    CoreEvent e = null;
                    var watch = Stopwatch.StartNew();
                    for (var id = 1; e?.RawEvent?.GetType().FullName != "OrionPlugin.OrionEvent" && watch.ElapsedMilliseconds < 60000; id += 2)
                    {
                        var time = DateTime.Now;
                        orion.AddEvent(new OrionProSoap.OrionProService.Event { EventId = id.ToString(), EventTypeId = 28, EventDate = time, ItemId = 8, ItemType = "READER", SectionId = 1, LastName = "Petrov" });
                        orion.AddEvent(new OrionProSoap.OrionProService.Event { EventId = (id + 1).ToString(), EventTypeId = 28, EventDate = time.AddMilliseconds(10), ItemId = 7, ItemType = "READER", SectionId = 1, LastName = "Ivanov" });
                        e = events.Dequeue(1000);
                    }
                    Assert.Equal("OrionPlugin.OrionEvent", e?.RawEvent?.GetType().FullName);
                    Assert.Equal(channel.ChannelId, e.ChannelId);
                    Assert.Equal("Ivanov", Get(e.RawEvent, "PersonLastName"));
                    Assert.Equal(7, Get(e.RawEvent, "DeviceItemId"));
                    Assert.Equal(28, Get(e.RawEvent, "EventCode"));
                }
            }
        }

        // 044's Orion plug-in, two-factor verification: with it on for the channel, the processor pairs the channel's
        // recognized face with the Orion card event of the same person that waits for confirmation and opens the door
        // through Orion's ControlItems (the stand-in stubs/OrionProSoap records the command), then raises the door-opened
        // event. The channel's own events reach the processor through its ServerEventReceiver, as the server's
        // DistributeCoreEvent hands them (the face recognizer's and the processor's own card event).
        [Fact]
        public void AFaceAndAWaitingCardOfOnePersonOpenTheDoorThroughOrion()
        {
            var processorId = new Guid("B8DB5BC2-3D5F-4C4E-8774-0F09238290D8");
            using (var orion = new OrionProSoap.OrionProService())
            {
                orion.AddUser("operator", "secret");
                orion.AddSection(1, "Hall");
                orion.AddDeviceItem(7, "Reader 7", "READER");
                orion.AddEventType(28, "Access request", false);
                var asm = typeof(PluginFactory).Assembly;
                var general = Activator.CreateInstance(asm.GetType("OrionPlugin.Settings.OrionGeneralSettings", true), true);
                general.GetType().GetProperty("Address").SetValue(general, orion.Address);
                general.GetType().GetProperty("Login").SetValue(general, "operator");
                general.GetType().GetProperty("Password").SetValue(general, "secret");
                var channelSettings = Activator.CreateInstance(asm.GetType("OrionPlugin.Settings.OrionChannelSettings", true), ParsecPluginTests.AnyInstance, null,
                    new object[] { new List<int> { 7 }, new List<int>(), new List<int>(), true }, null);

                var events = new DataQueue<CoreEvent>(100);
                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new ParsecPluginTests.Camera() })
                {
                    var receiver = new ServerEventReceiver(channel.ChannelId);
                    channel.EventReceiver = receiver;
                    receiver.Start();
                    channel.AttachEventQueue(Guid.NewGuid(), events);
                    channel.StartEventsProcessing();
                    channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = general, channelSpecificSettings = channelSettings });
                    // The processor's poller starts after its login and loads, looking back five seconds from then: the card
                    // event is raised again, with a new id, each second until one comes through.
                    CoreEvent card = null;
                    var watch = Stopwatch.StartNew();
                    for (var id = 1; card?.RawEvent?.GetType().FullName != "OrionPlugin.OrionEvent" && watch.ElapsedMilliseconds < 60000; id++)
                    {
                        orion.AddEvent(new OrionProSoap.OrionProService.Event
                        {
                            EventId = id.ToString(), EventTypeId = 28, EventDate = DateTime.Now, ItemId = 7, ItemType = "READER",
                            SectionId = 1, LastName = "Petrov", FirstName = "Ivan", MiddleName = "Sergeevich", PersonId = 42, PassMode = 1,
                            IsConfirmationWaiting = true
                        });
                        card = events.Dequeue(1000);
                    }
                    Assert.Equal("OrionPlugin.OrionEvent", card?.RawEvent?.GetType().FullName);

                    var face = (FaceRecognition.Events.FaceDetectedNotifyEvent)System.Runtime.Serialization.FormatterServices
                        .GetUninitializedObject(typeof(FaceRecognition.Events.FaceDetectedNotifyEvent));
                    face.LastName = "Petrov";
                    face.FirstName = "Ivan";
                    face.Patronymic = "Sergeevich";
                    face.ExternalId = "42";
                    face.EventTime = card.RawEvent.EventTime;
                    receiver.GenerateEvent(CoreEvent.CreateChannelEvent(channel.ChannelId, face, null, EventCategories.None));
                    Assert.Empty(orion.Commands);
                    receiver.GenerateEvent(card);

                    CoreEvent opened = null;
                    watch.Restart();
                    while (opened?.RawEvent?.GetType().FullName != "OrionPlugin.OrionDoorOpenedEvent" && watch.ElapsedMilliseconds < 30000)
                        opened = events.Dequeue(1000);
                    Assert.Equal("OrionPlugin.OrionDoorOpenedEvent", opened?.RawEvent?.GetType().FullName);
                    var command = Assert.Single(orion.Commands);
                    Assert.Equal(42, command.Item1);
                    Assert.Equal(new[] { 7 }, command.Item2);
                }
            }
        }

        private static readonly Guid OrionSystemId = new Guid("F8346B43-965A-4B76-91F6-AD2CC606EFF6");

        private static string Settings(int port, string password) =>
            "{\"secure\":false,\"host\":\"127.0.0.1\",\"port\":" + port + ",\"login\":\"operator\",\"password\":\"" + password + "\"}";

        [Fact]
        public void TheRegisteredOrionFaceProviderListsThePersonsAndCompanies()
        {
            var factory = PluginFactory.GetDeviceRegistry().FaceProviderFactories[OrionSystemId];
            using (var orion = new OrionProSoap.OrionProService())
            {
                orion.AddUser("operator", "secret");
                orion.AddCompany(3, "Staff");
                orion.AddCompany(4, "Guards");
                orion.AddPerson(new OrionProSoap.OrionProService.Person { Id = 42, LastName = "Petrov", FirstName = "Ivan", MiddleName = "Sergeevich", CompanyId = 3, Photo = new byte[] { 1, 2, 3 } });
                orion.AddPerson(new OrionProSoap.OrionProService.Person { Id = 43, LastName = "Sidorov", FirstName = "Oleg", CompanyId = 4, IsDismissed = true });
                var syncId = Guid.NewGuid();
                var provider = factory.CreateConnectionAsync(Settings(orion.Port, "secret"), syncId).Result;
                try
                {
                    Assert.Equal(2, provider.GetPersonsCountAsync().Result);
                    var person = Assert.Single(provider.GetPersonsAsync(0, 100).Result);
                    Assert.Equal("42", person.ExternalId);
                    Assert.Equal("Petrov", person.SecondName);
                    Assert.Equal("Sergeevich", person.Patronymic);
                    Assert.Equal(syncId.ToString(), person.ExternalSystemId);

                    var withPhoto = provider.FindPersonWithPhotoByIdAsync("42").Result;
                    Assert.Equal(new[] { "3" }, withPhoto.ExternalGroupsIds);
                    Assert.Equal(new[] { Convert.ToBase64String(new byte[] { 1, 2, 3 }) }, withPhoto.FaceImagesInBase64);
                    Assert.Null(provider.FindPersonWithPhotoByIdAsync("43").Result);

                    Assert.Equal(2, provider.GetGroupsCountAsync().Result);
                    var groups = provider.GetGroupsAsync(0, 100).Result.ToList();
                    Assert.Equal(new[] { "3", "4" }, groups.Select(g => g.ExternalId));
                    Assert.Equal("Guards", groups[1].Name);
                    Assert.Equal("Staff", provider.FindGroupByIdAsync("3").Result.Name);
                }
                finally
                {
                    provider.Dispose();
                }
            }
        }

        // The Orion general settings' connection test (the settings window's view model, no WPF-typed field): it logs in
        // and loads each section's readers, loops and relays for the channel tab; a wrong password ends as WrongAuth with
        // no devices loaded.
        [Fact]
        public void TheSettingsConnectionTestLoadsTheSectionsDevices()
        {
            PluginFactory.GetDeviceRegistry();
            using (var orion = new OrionProSoap.OrionProService())
            {
                orion.AddUser("operator", "secret");
                orion.AddSection(1, "Hall");
                orion.AddSection(2, "Yard");
                orion.AddDeviceItem(7, "Reader 7", "READER");
                orion.AddDeviceItem(8, "Relay 8", "RELAY");
                orion.AddDeviceItem(9, "Zone 9", "ZONE");
                orion.AddSectionItem(1, 7);
                orion.AddSectionItem(1, 9);
                orion.AddSectionItem(2, 8);
                Assert.Equal("TestSuccessful", TestConnection(orion, "secret", out var loaded));
                Assert.Equal(2, loaded.Count);
                Assert.Equal("Reader 7", Assert.Single(Items(loaded[0], "DeviceReaders")));
                Assert.Empty(Items(loaded[0], "DeviceLoops"));
                Assert.Equal("Relay 8", Assert.Single(Items(loaded[1], "DeviceRelays")));

                Assert.Equal("WrongAuth", TestConnection(orion, "wrong", out loaded));
                Assert.Null(loaded);
            }
        }

        private static string TestConnection(OrionProSoap.OrionProService orion, string password, out System.Collections.IList loaded)
        {
            var type = typeof(PluginFactory).Assembly.GetType("GeneralSettingsViewModel", true);
            var vm = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { orion.Address, "operator", password, false }, null);
            System.Collections.IList devices = null;
            var devicesLoaded = type.GetEvent("DevicesLoaded");
            Action<object> handler = list => devices = (System.Collections.IList)list;
            devicesLoaded.AddEventHandler(vm, Delegate.CreateDelegate(devicesLoaded.EventHandlerType, handler.Target, handler.Method));
            ((ICommand)type.GetProperty("TestConnectionCommand").GetValue(vm)).Execute(null);
            var deadline = DateTime.Now.AddSeconds(30);
            while ((bool)type.GetProperty("IsCheckingConnection").GetValue(vm) && DateTime.Now < deadline)
                Thread.Sleep(50);
            loaded = devices;
            return type.GetProperty("ConnectionStatus").GetValue(vm).ToString();
        }

        private static IEnumerable<string> Items(object section, string list) =>
            ((System.Collections.IEnumerable)section.GetType().GetProperty(list).GetValue(section)).Cast<object>()
            .Select(i => (string)i.GetType().GetProperty("Name").GetValue(i));

        // A wrong password: the service refuses the login, and the factory reports a connection error, not a provider.
        [Fact]
        public void AWrongOrionPasswordIsAConnectionError()
        {
            var factory = PluginFactory.GetDeviceRegistry().FaceProviderFactories[OrionSystemId];
            using (var orion = new OrionProSoap.OrionProService())
            {
                orion.AddUser("operator", "secret");
                var error = Assert.Throws<AggregateException>(() => factory.CreateConnectionAsync(Settings(orion.Port, "wrong"), Guid.NewGuid()).Result);
                Assert.IsType<ExternalSystemConnectionException>(error.InnerException);
            }
        }
    }
}
