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
            // The settings editor as ParsecEventProcessor.EditSettings makes it (ParsecSettingsESE over the saved settings):
        // the domains saved before come back selected, and only the ones still selected are saved again.
        [Fact]
        public void TheSettingsEditorSavesOnlyTheSelectedDomains()
        {
            var general = Activator.CreateInstance(T("Settings.GeneralSettings.ParsecGeneralConnectionSettings"), true);
            general.GetType().GetProperty("Address").SetValue(general, "127.0.0.1");
            general.GetType().GetProperty("OnvifPort").SetValue(general, 8081);
            var domains = Array.CreateInstance(T("Settings.GeneralSettings.DomainConnectionSettings"), 2);
            domains.SetValue(Activator.CreateInstance(domains.GetType().GetElementType(), "SYSTEM", "parsec", "secret"), 0);
            domains.SetValue(Activator.CreateInstance(domains.GetType().GetElementType(), "BRANCH", "guard", "pass"), 1);
            general.GetType().GetProperty("ConnectionSettingsToDomains").SetValue(general, domains);
            var channelSettings = Activator.CreateInstance(T("Settings.ChannelSpecificSettings.ParsecChannelSpecificSettings"), true);

            var editor = (IDisposable)Activator.CreateInstance(T("ParsecSettingsViewModel"), Any, null, new[] { general, channelSettings }, null);
            using (editor)
            {
                var generalVm = editor.GetType().GetProperty("GeneralConnectionSettingsVm").GetValue(editor);
                var list = (IList)generalVm.GetType().GetProperty("DomainsList").GetValue(generalVm);
                Assert.Equal(2, list.Count);
                Assert.True((bool)list[1].GetType().GetProperty("IsSelected").GetValue(list[1]));
                list[1].GetType().GetProperty("IsSelected").SetValue(list[1], false);

                var saved = generalVm.GetType().GetMethod("GetConnectionSettings").Invoke(generalVm, null);
                Assert.Equal("127.0.0.1", saved.GetType().GetProperty("Address").GetValue(saved));
                Assert.Equal(8081, saved.GetType().GetProperty("OnvifPort").GetValue(saved));
                var savedDomains = (Array)saved.GetType().GetProperty("ConnectionSettingsToDomains").GetValue(saved);
                var domain = Assert.Single(savedDomains.Cast<object>());
                Assert.Equal("SYSTEM", domain.GetType().GetProperty("DomainName").GetValue(domain));
                Assert.Equal("secret", domain.GetType().GetProperty("Password").GetValue(domain));
            }
        }
            // The editor's general part downloads the service's domains (its download command): a domain it held keeps its
        // view model and selection, a new one comes selected; the names go to the plug-in's domain cache.
        [Fact]
        public void DownloadingTheDomainsKeepsTheSelectionOfTheKnownOnes()
        {
            using (var service = new ParsecIntegrationServer())
            {
                service.AddDomain("SYSTEM", "parsec", "secret");
                service.AddDomain("BRANCH", "guard", "pass");
                var general = Activator.CreateInstance(T("Settings.GeneralSettings.ParsecGeneralConnectionSettings"), true);
                general.GetType().GetProperty("Address").SetValue(general, "127.0.0.1");
                general.GetType().GetProperty("Port").SetValue(general, (ushort)service.Port);
                var domains = Array.CreateInstance(T("Settings.GeneralSettings.DomainConnectionSettings"), 1);
                domains.SetValue(Activator.CreateInstance(domains.GetType().GetElementType(), "SYSTEM", "parsec", "secret"), 0);
                general.GetType().GetProperty("ConnectionSettingsToDomains").SetValue(general, domains);
                var channelSettings = Activator.CreateInstance(T("Settings.ChannelSpecificSettings.ParsecChannelSpecificSettings"), true);
                var cache = T("ParsecChannelList");
                var editor = (IDisposable)Activator.CreateInstance(T("ParsecSettingsViewModel"), Any, null, new[] { general, channelSettings }, null);
                try
                {
                    var generalVm = editor.GetType().GetProperty("GeneralConnectionSettingsVm").GetValue(editor);
                    var known = ((IList)generalVm.GetType().GetProperty("DomainsList").GetValue(generalVm))[0];
                    known.GetType().GetProperty("IsSelected").SetValue(known, false);

                    ((System.Windows.Input.ICommand)generalVm.GetType().GetProperty("DownloadDomainsCommand").GetValue(generalVm)).Execute(null);
                    var watch = Stopwatch.StartNew();
                    IList list;
                    while (((list = (IList)generalVm.GetType().GetProperty("DomainsList").GetValue(generalVm)).Count != 2 ||
                            (bool)generalVm.GetType().GetProperty("IsDownloadingDomains").GetValue(generalVm)) && watch.ElapsedMilliseconds < 30000)
                        System.Threading.Thread.Sleep(20);

                    Assert.Equal(2, list.Count);
                    Assert.Same(known, list[0]);
                    Assert.False((bool)known.GetType().GetProperty("IsSelected").GetValue(known));
                    Assert.Equal("BRANCH", list[1].GetType().GetProperty("DomainName").GetValue(list[1]));
                    Assert.True((bool)list[1].GetType().GetProperty("IsSelected").GetValue(list[1]));
                    Assert.Equal(2, ((IList)cache.GetMethod("GetEntries", BindingFlags.Static | BindingFlags.Public).Invoke(null, null)).Count);
                }
                finally
                {
                    editor.Dispose();
                    cache.GetMethod("UpdateDomainNames", BindingFlags.Static | BindingFlags.Public).Invoke(null, new object[] { new List<string>() });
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
                orion.AddEvent(new OrionProSoap.OrionProService.Event
                {
                    EventId = "1", EventTypeId = 28, EventDate = DateTime.Now.AddSeconds(-2), ItemId = 7, ItemType = "READER",
                    SectionId = 1, LastName = "Petrov", FirstName = "Ivan", MiddleName = "Sergeevich", PersonId = 42, PassMode = 1,
                    IsConfirmationWaiting = true
                });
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
                    CoreEvent card = null;
                    var watch = Stopwatch.StartNew();
                    while (card?.RawEvent?.GetType().FullName != "OrionPlugin.OrionEvent" && watch.ElapsedMilliseconds < 60000)
                        card = events.Dequeue(1000);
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
