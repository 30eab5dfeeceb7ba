using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's channel of system events: the server hands it each system event, and it passes
    // the event on to the subscribers that selected the event's type.
    [Collection("Environment.ExitCode")]
    public class SystemEventsChannelTests
    {
            private sealed class NoRtChannels : IRtChannelsController
        {
            public void AddRtChannel(Guid channelId) { }
            public void StartRtChannel(Guid channelId) { }
            public void StopRtChannel(Guid channelId) { }
            public void RemoveRtChannel(Guid channelId) { }
            public void RemoveAllRtChannels() { }
            public event Action<Guid> RtChannelStarted { add { } remove { } }
            public event Action<Guid> RtChannelRemoved { add { } remove { } }
        }

        // The client's system events channel as its subscription manager fills it: the selection it pushes to the
        // info channels is what its subscribers want.
        private sealed class SystemEventsChannel : ServerSystemEventsChannel
        {
            public SelectedItems<Guid> Selection { get { return SelectedItemsForAllSubscribers; } }
        }

        [System.Runtime.InteropServices.Guid("5B0D6B8E-2C53-4C4B-9E0A-1F7C11D0A001")]
        private sealed class DoorOpened : RawEvent { }

        [System.Runtime.InteropServices.Guid("5B0D6B8E-2C53-4C4B-9E0A-1F7C11D0A002")]
        private sealed class DoorClosed : RawEvent { }

        // A subscriber's new subscription replaces its old one; UnsubscribeAll leaves the channel wanting nothing.
        [Fact]
        public void SystemEventSubscriptionOfAnIdIsReplacedAndAllAreDropped()
        {
            var channel = new SystemEventsChannel();
            var manager = new SystemEventSubscriptionManager(new NoRtChannels(), channel);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            NewChannelEventEventHandler handler = (sender, e) => { };

            manager.SubscribeSystemEvent(first, typeof(DoorOpened), handler);
            manager.SubscribeSystemEvent(first, typeof(DoorClosed), handler);
            Assert.False(channel.Selection.Contains(typeof(DoorOpened).GUID));
            Assert.True(channel.Selection.Contains(typeof(DoorClosed).GUID));

            manager.SubscribeSystemEvent(second, handler);
            Assert.True(channel.Selection.All);
            manager.UnsubscribeSystemEvent(second);
            Assert.False(channel.Selection.All);

            manager.UnsubscribeAll();
            Assert.False(channel.Selection.Contains(typeof(DoorClosed).GUID));
        }

        [System.Runtime.InteropServices.Guid("6F0C1C2E-3B7A-4D55-9A0B-1E2F3A4B5C6D")]
        public sealed class LicenseChangedEvent : RawEvent { }

        [System.Runtime.InteropServices.Guid("0B5E2A71-8C4D-4E1F-A2B3-C4D5E6F7A8B9")]
        public sealed class DiskFullEvent : RawEvent { }

        [Fact]
        public void ServerSystemEventsReachTheSubscribersThatSelectedTheirType()
        {
            var channel = new ServerRealTimeSystemEventsChannel();
            var received = new List<string>();
            Guid all = Guid.NewGuid(), license = Guid.NewGuid(), disk = Guid.NewGuid(), failing = Guid.NewGuid();

            channel.SubscribeEvents(failing, new SystemEventsSubscriber(SelectedItems<Guid>.CreateAll(), (s, e) => { throw new InvalidOperationException(); }));
            channel.SubscribeEvents(all, new SystemEventsSubscriber(SelectedItems<Guid>.CreateAll(), (s, e) => received.Add("all:" + e.ChEvent.RawEvent.GetType().Name)));
            channel.SubscribeEvents(license, new SystemEventsSubscriber(SelectedItems<Guid>.CreateSelective(typeof(LicenseChangedEvent).GUID), (s, e) => received.Add("license")));
            channel.SubscribeEvents(disk, new SystemEventsSubscriber(SelectedItems<Guid>.CreateSelective(typeof(DiskFullEvent).GUID), (s, e) => received.Add("disk")));

            channel.DistributeSystemEvent(CoreEvent.CreateSystemEvent(new LicenseChangedEvent(), null, default(EventCategories)));
            Assert.Equal(new[] { "all:LicenseChangedEvent", "license" }, received);

            received.Clear();
            channel.UnsubscribeEvents(all);
            channel.DistributeSystemEvent(CoreEvent.CreateSystemEvent(new DiskFullEvent(), null, default(EventCategories)));
            Assert.Equal(new[] { "disk" }, received);
        }
    }
}
