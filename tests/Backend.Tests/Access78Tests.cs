using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Events;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using ParsecIntegrationService;
using Xunit;

namespace Backend.Tests
{
    // Issue 44 (part access7): 072's Parsec plug-in (and 044's Orion two-factor verification, below), registered through the server's plug-in host: its processor,
    // attached to a channel, opens a session on the integration service (the stand-in stubs/ParsecIntegrationService on
    // 127.0.0.1) and raises the events of the channel's chosen doors as the channel's ParsecEvent.
    public class Access78Tests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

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

        private static Type T(string name) => typeof(PluginFactory).Assembly.GetType("ParsecPlugin." + name, true);

        private static object Field(object o, string name) => o.GetType().GetField(name, Any).GetValue(o);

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
                var channelSettings = Activator.CreateInstance(asm.GetType("OrionPlugin.Settings.OrionChannelSettings", true), Any, null,
                    new object[] { new List<int> { 7 }, new List<int>(), new List<int>(), true }, null);

                var events = new DataQueue<CoreEvent>(100);
                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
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
    }
}
