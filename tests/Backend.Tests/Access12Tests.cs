using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Events;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using ParsecIntegrationService;
using ParsecOnvifService;
using Xunit;

namespace Backend.Tests
{
    // Issue 44 (part access12): 072's Parsec two-factor verification, through the server's plug-in host: the processor,
    // with two-factor verification on for the channel, subscribes to the access-control system's ONVIF events (the
    // stand-in stubs/ParsecOnvifService on 127.0.0.1); a request of the channel's access point is answered Denied while
    // no face was recognized, and Granted once the channel's face recognition comes.
    public class Access12Tests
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
                        typeof(Access12Tests).GetMethod("Capture", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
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
    }
}
