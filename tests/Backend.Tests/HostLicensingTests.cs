using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The events the server generates for a channel it serves (ServerHost.DistributeCoreEvent hands them to the
    // channel's ServerEventReceiver) reach the channel's listeners only while the receiver is started.
    public class HostLicensingTests
    {
        [Fact]
        public void GeneratedEventsReachTheListenersOnlyWhileTheReceiverRuns()
        {
            var channelId = Guid.NewGuid();
            var receiver = new ServerEventReceiver(channelId);
            var received = new List<CoreEvent>();
            receiver.ChannelEventCame += (sender, e) => received.Add(e.ChEvent);
            CoreEvent Generate() => CoreEvent.CreateChannelEvent(channelId, new ServerStartedEvent(),
                InitiatorProvider.GetInitiator(SystemInitiatorTypes.Server), EventCategories.System);

            receiver.GenerateEvent(Generate());
            receiver.StartReceiving();
            var passed = Generate();
            receiver.GenerateEvent(passed);
            receiver.StopReceiving();
            receiver.GenerateEvent(Generate());

            Assert.Equal(new[] { passed }, received);
        }
    }
}
