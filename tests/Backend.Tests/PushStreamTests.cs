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
        [Fact]
        public void PushStreamProviderReceivesTheFramesOfTheStreamsStarted()
        {
            var channel = new SecChannel { Name = "push", PushDeviceTypes = PushTypes.PushAvigilon };
            using (var subsystem = new PushSubsystemImpl(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                subsystem.Start();

                var agent = new RemotePushConnectionLogic();
                agent.Connect("127.0.0.1", subsystem.Port);
                agent.SendChannelId(channel.Id);
                Assert.True(agent.GetResponse());
                agent.SetFrameFormat(ConnectionState.Initialization);

                var transmitter = new RemotePushConnectionLogic();
                object command = null;
                var agentThread = new Thread(() =>
                {
                    command = agent.Receive();
                    var request = (PushRequest)agent.Receive();
                    transmitter.Connect("127.0.0.1", subsystem.Port);
                    transmitter.SendChannelId(channel.Id);
                    transmitter.GetResponse();
                    transmitter.SetFrameFormat(ConnectionState.Connecting);
                    transmitter.SendObject(request.Id);
                    // The main stream's sound is not started: only the video reaches the channel.
                    transmitter.SendObject(new RawFrameWrapper(new RawG711UFrame(new ByteArrayReference(new byte[] { 7 }))));
                    transmitter.SendObject(new RawFrameWrapper(new RawH264IFrame(new ByteArrayReference(new byte[] { 1, 2, 3 }))));
                }) { IsBackground = true };
                agentThread.Start();

                var provider = new PushStreamProvider(null, subsystem, channel.ExtractConnectionParameters(), channel.ExtractSubStreamParameters());
                var received = new List<NewRawFrameEventArgs>();
                var cameFrame = new ManualResetEventSlim();
                provider.NewRawFrame += (sender, e) => { lock (received) received.Add(e); cameFrame.Set(); };
                provider.StartStream(ChannelStreamTypes.SubStreamA);

                Assert.True(cameFrame.Wait(15000));
                Thread.Sleep(300);
                provider.Release();
                agent.Stop();
                transmitter.Stop();

                Assert.Equal("cnct", command);
                var frame = Assert.Single(received);
                Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
                var video = Assert.IsType<RawH264IFrame>(frame.Frame);
                Assert.Equal(new byte[] { 1, 2, 3 }, video.UndecodedRefData.Buffer);
                Assert.True(DateTime.UtcNow - video.TimeStamp < TimeSpan.FromSeconds(15));
            }
        }
    }
}
