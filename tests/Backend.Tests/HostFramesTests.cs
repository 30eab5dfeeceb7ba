using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's channel of system events: the server hands it each system event, and it passes
    // the event on to the subscribers that selected the event's type.
    public class HostFramesTests
    {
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
