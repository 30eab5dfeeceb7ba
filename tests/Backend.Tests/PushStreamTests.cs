using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer.Push;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // A push channel's camera service (PushStreamProvider) takes the frames a push agent's transmitter sends over the
    // push links on 127.0.0.1 through the push subsystem; the agent's and transmitter's steps (PushAgent and
    // PushTransmitter wait on ServerContext) are played by their link class RemotePushConnectionLogic.
    public class PushStreamTests
    {
        private readonly SecChannel _channel = new SecChannel { Name = "push", PushDeviceTypes = PushTypes.PushAvigilon };

        private readonly List<NewRawFrameEventArgs> _received = new List<NewRawFrameEventArgs>();

        private readonly List<object> _commands = new List<object>();

        // Plays the agent: its control link, then for each "cnct" a transmitter link sending the frames of send(link number).
        private RemotePushConnectionLogic StartAgent(PushSubsystemImpl subsystem, int links, Func<int, RawFrameWrapper[]> send)
        {
            var agent = new RemotePushConnectionLogic();
            agent.Connect("127.0.0.1", subsystem.Port);
            agent.SendChannelId(_channel.Id);
            Assert.True(agent.GetResponse());
            agent.SetFrameFormat(ConnectionState.Initialization);
            new Thread(() =>
            {
                try
                {
                for (var i = 0; i < links; i++)
                {
                    lock (_commands) _commands.Add(agent.Receive());
                    var request = (PushRequest)agent.Receive();
                    var transmitter = new RemotePushConnectionLogic();
                    transmitter.Connect("127.0.0.1", subsystem.Port);
                    transmitter.SendChannelId(_channel.Id);
                    transmitter.GetResponse();
                    transmitter.SetFrameFormat(ConnectionState.Connecting);
                    transmitter.SendObject(request.Id);
                    foreach (var frame in send(i))
                        transmitter.SendObject(frame);
                    if (i < links - 1)
                        transmitter.Stop();
                }
                }
                catch (Exception)
                {
                    // the test ended and closed the links while the agent still read
                }
            }) { IsBackground = true }.Start();
            return agent;
        }

        private PushStreamProvider StartProvider(PushSubsystemImpl subsystem, int frames, out ManualResetEventSlim allCame)
        {
            var provider = new PushStreamProvider(null, subsystem, _channel.ExtractConnectionParameters(), _channel.ExtractSubStreamParameters());
            var came = allCame = new ManualResetEventSlim();
            provider.NewRawFrame += (sender, e) => { lock (_received) { _received.Add(e); if (_received.Count == frames) came.Set(); } };
            provider.StartStream(ChannelStreamTypes.SubStreamA);
            return provider;
        }

        private static RawFrameWrapper Video(byte b)
        {
            return new RawFrameWrapper(new RawH264IFrame(new ByteArrayReference(new byte[] { b, 2, 3 })));
        }

        [Fact]
        public void PushStreamProviderReceivesTheFramesOfTheStreamsStarted()
        {
            using (var subsystem = new PushSubsystemImpl(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                subsystem.Start();
                // The main stream's sound is not started: only the video reaches the channel.
                var agent = StartAgent(subsystem, 1, i => new[]
                {
                    new RawFrameWrapper(new RawG711UFrame(new ByteArrayReference(new byte[] { 7 }))), Video(1)
                });
                ManualResetEventSlim came;
                var provider = StartProvider(subsystem, 1, out came);

                Assert.True(came.Wait(15000));
                Thread.Sleep(300);
                provider.Release();
                agent.Stop();

                Assert.Equal(new object[] { "cnct" }, _commands);
                var frame = Assert.Single(_received);
                Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
                var video = Assert.IsType<RawH264IFrame>(frame.Frame);
                Assert.Equal(new byte[] { 1, 2, 3 }, video.UndecodedRefData.Buffer);
                Assert.True(DateTime.UtcNow - video.TimeStamp < TimeSpan.FromSeconds(15));
            }
        }

        [Fact]
        public void PushStreamAsksTheAgentForANewLinkWhenTheLinkDrops()
        {
            using (var subsystem = new PushSubsystemImpl(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                subsystem.Start();
                var agent = StartAgent(subsystem, 2, i => new[] { Video((byte)(10 + i)) });
                ManualResetEventSlim came;
                var provider = StartProvider(subsystem, 2, out came);

                Assert.True(came.Wait(20000));
                provider.Release();
                agent.Stop();

                Assert.Equal(new object[] { "cnct", "cnct" }, _commands);
                Assert.Equal(new byte[] { 10, 11 }, new[] { _received[0].Frame.UndecodedRefData[0], _received[1].Frame.UndecodedRefData[0] });
            }
        }
    }
}
