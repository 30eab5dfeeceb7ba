using System;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Xunit;

namespace Backend.Tests
{
    // The multicast server's subscriptions (ChannelClientTracker keyed by ChannelStreamKey) and the worker its
    // senders run on (AgentBase).
    public class MulticastServerTests
    {
        [Fact]
        public void SameStreamOfTwoClientsIsOneChannelUntilBothLeave()
        {
            var tracker = new ChannelClientTracker();
            var channelId = Guid.NewGuid();
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            tracker.RegisterClient(new ChannelStreamKey(channelId, StreamTypes.Main), first);
            tracker.RegisterClient(new ChannelStreamKey(channelId, StreamTypes.Main), second);
            tracker.RegisterClient(new ChannelStreamKey(channelId, StreamTypes.Extra), first);

            Assert.Equal(2, tracker.GetActiveChannels().Count);

            tracker.UnregisterClient(new ChannelStreamKey(channelId, StreamTypes.Main), first);
            Assert.True(tracker.HasClients(new ChannelStreamKey(channelId, StreamTypes.Main)));

            // Clients last seen before the threshold are dropped; their emptied channels go on RemoveEmptyChannels.
            var emptied = tracker.PruneExpiredClients(DateTime.UtcNow.AddMinutes(1));
            Assert.Equal(2, emptied.Count);
            Assert.Empty(tracker.GetActiveChannels());
            tracker.RemoveEmptyChannels();
            Assert.False(tracker.HasClients(new ChannelStreamKey(channelId, StreamTypes.Main)));
        }

        private sealed class FailingAgent : AgentBase
        {
            public int Passes;

            public FailingAgent() : base("test agent", true)
            {
            }

            protected override void RefreshChannels()
            {
                if (++Passes == 3)
                    throw new InvalidOperationException("pass failed");
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void WorkerWhosePassFailsEndsAndRunsItsStoppedHandlers()
        {
            var agent = new FailingAgent();
            var stopped = new ManualResetEventSlim();
            EventHandler onStopped = (sender, e) => stopped.Set();
            agent.AddStoppedHandler(onStopped);

            ((IMulticastStartable)agent).Start();

            Assert.True(stopped.Wait(5000));
            Assert.False(agent.IsRunning());
            Assert.Equal(3, agent.Passes);

            // Restarted, it runs again until a stop is asked for; stopped on purpose with the handler removed first,
            // the handler does not run.
            stopped.Reset();
            agent.Restart();
            Assert.True(agent.IsRunning());
            agent.RemoveStoppedHandler(onStopped);
            agent.Stop();
            Assert.False(agent.IsRunning());
            Assert.False(stopped.IsSet);
        }
    }
}
